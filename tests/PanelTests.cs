using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.UI;
using Xunit;

namespace PropertyTools.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// Four properties: a mandatory, non-blank Part Number; Finish, limited to its two items;
        /// the ¤-prefixed entry, which the tests expect to show and set the part's BOM structure;
        /// and Coating, whose list depends on Finish, with Painted giving list 1 and Raw list 2.
        /// </summary>
        private const string Config =
            "<Config><Properties>" +
            "<Property Id=\"1\" Name=\"Part Number\" Mandatory=\"true\" AllowBlank=\"false\"/>" +
            "<Property Id=\"2\" Name=\"Finish\" ListOnly=\"true\"><Item Id=\"1\" Value=\"Painted\"/><Item Id=\"2\" Value=\"Raw\"/></Property>" +
            "<Property Id=\"3\" Name=\"¤ BOM Structure\"/>" +
            "<Property Id=\"4\" Name=\"Coating\" LinkedListProperty=\"Finish\">" +
            "<LinkedList Id=\"1\"><Item Id=\"1\" Value=\"Gloss\"/><Item Id=\"2\" Value=\"Matt\"/></LinkedList>" +
            "<LinkedList Id=\"2\"><Item Id=\"3\" Value=\"Mill\"/></LinkedList>" +
            "<Link Value=\"Painted\" ListId=\"1\"/><Link Value=\"Raw\" ListId=\"2\"/></Property>" +
            "</Properties></Config>";

        /// <summary>The panel of a manager as the add-in creates it, in a shown window, with two parts on disk.</summary>
        private sealed class PanelFixture : IDisposable
        {
            /// <summary>
            /// Field initializers run before the constructor body, so the test home exists before
            /// the configuration and part files are written.
            /// </summary>
            private readonly TestHome m_home = new TestHome();
            private readonly Form m_form = new Form();

            public PanelFixture()
            {
                Directory.CreateDirectory(PropertyToolsConfigurationStore.ConfigDirectory);
                File.WriteAllText(PropertyToolsConfigurationStore.ConfigFilePath, Config);
                // Bracket has Part Number in the design tracking set and Finish in the
                // user-defined set. Plate has only a Part Number, so its Finish and Coating start
                // out missing.
                Bracket = WritePart("Bracket.ipt", "Part Number=BR-100\n[propertyset Inventor User Defined Properties]\nFinish=Painted");
                Plate = WritePart("Plate.ipt", "Part Number=PL-200");
                Manager = new PropertyPanelManager(App, "{TEST}");
                // Bracket is opened before the dockable window is created, so the panel's first
                // load shows it.
                App.HostDocuments.OpenDocument(Bracket);
                Manager.EnsureDockableWindowCreated();
                m_form.Controls.Add(Manager.Control);
                m_form.Show();
            }

            public Host.Application App { get; } = new Host.Application();
            public PropertyPanelManager Manager { get; }
            public PropertyPanelControl Panel => Manager.Control;
            public string Bracket { get; }
            public string Plate { get; }

            private string WritePart(string name, string designTracking)
            {
                string path = Path.Combine(m_home.Path, name);
                File.WriteAllText(path, "[document]\ntype=kPartDocumentObject\n[propertyset Design Tracking Properties]\n" + designTracking + "\n");
                return path;
            }

            /// <summary>
            /// Reads a property of an open document. Convert.ToString turns a missing property into
            /// an empty string.
            /// </summary>
            public string Value(string file, string property) =>
                Convert.ToString(FindProperty(App.HostDocuments.OpenDocument(file, false), property)?.Value);

            /// <summary>
            /// Searches the panel's control tree depth first, in child order, and returns the first
            /// control of type T that matches. A non-matching control's subtree is searched before
            /// its next sibling, and null comes back when nothing matches.
            /// </summary>
            public T Find<T>(Func<T, bool> match, Control root = null) where T : Control =>
                (root ?? Panel).Controls.Cast<Control>().Select(c => c is T t && match(t) ? t : Find(match, c)).FirstOrDefault(c => c != null);

            /// <summary>
            /// Apply is found by its accessible name, and PerformClick runs its click handler as a
            /// user click would.
            /// </summary>
            public void ClickApply() => Find<Button>(b => b.AccessibleName == "Apply property changes").PerformClick();

            /// <summary>
            /// Disposes in reverse order of creation: the form, the manager, then the test home.
            /// </summary>
            public void Dispose()
            {
                m_form.Dispose();
                Manager.Dispose();
                m_home.Dispose();
            }
        }

        /// <summary>
        /// Returns the first property of that name across all property sets, in their order, or
        /// null when there is none.
        /// </summary>
        private static Inventor.Property FindProperty(Inventor._Document document, string name)
        {
            foreach (Inventor.PropertySet set in document.PropertySets)
                foreach (Inventor.Property property in set)
                    if (property.Name == name) return property;
            return null;
        }

        [Fact]
        public void Panel_ShowsTheConfiguredPropertiesOfTheActiveDocument_AndFollowsTheActiveDocument()
        {
            using (var fixture = new PanelFixture())
            {
                // DefinedProperties follows the configuration's order: index 0 is Part Number, 1
                // is Finish and 2 is the BOM structure entry.
                Assert.Equal("Bracket.ipt", fixture.Panel.LoadedValues.TargetFileName);
                Assert.Equal("BR-100", fixture.Panel.LoadedValues.DefinedProperties[0].TextValue);
                Assert.NotNull(fixture.Find<TextBox>(t => t.Text == "BR-100"));

                fixture.App.HostDocuments.OpenDocument(fixture.Plate);
                // The refresh with resetSelection makes the panel load the now active Plate. There
                // Finish, which is absent from the file, reports as not existing.
                fixture.Manager.RequestRefresh(applyTheme: false, resetSelection: true);

                Assert.Equal("Plate.ipt", fixture.Panel.LoadedValues.TargetFileName);
                Assert.Equal("PL-200", fixture.Panel.LoadedValues.DefinedProperties[0].TextValue);
                Assert.False(fixture.Panel.LoadedValues.DefinedProperties[1].Exists);
            }
        }

        [Fact]
        public void Apply_WritesTheEditedValueIntoTheDocumentAndItsFile()
        {
            using (var fixture = new PanelFixture())
            {
                fixture.Find<TextBox>(t => t.Text == "BR-100").Text = "BR-101";
                fixture.ClickApply();

                // Apply changes the open document at once. The file holds the new value only after
                // Save, so the test saves before reading it.
                Assert.Equal("BR-101", fixture.Value(fixture.Bracket, "Part Number"));
                fixture.App.HostDocuments.OpenDocument(fixture.Bracket, false).Save();
                Assert.Contains("Part Number=BR-101", File.ReadAllText(fixture.Bracket));
            }
        }

        [Fact]
        public void Apply_SetsTheBomStructureChosenInItsList()
        {
            using (var fixture = new PanelFixture())
            {
                var definition = ((Host.PartDocument)fixture.App.ActiveDocument).ComponentDefinition;
                // The part's BOM structure shows as Normal before any change. The list is found by
                // its Purchased item.
                Assert.Equal("Normal", fixture.Panel.LoadedValues.DefinedProperties[2].TextValue);

                ComboBox bom = fixture.Find<ComboBox>(c => c.Items.Cast<object>().Any(i => i.ToString() == "Purchased"));
                bom.SelectedIndex = bom.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("Purchased");
                fixture.ClickApply();

                // Applying sets the enum on the part's component definition, fetched before the
                // change.
                Assert.Equal(Inventor.BOMStructureEnum.kPurchasedBOMStructure, definition.BOMStructure);
            }
        }

        [Fact]
        public void Apply_IsBlockedWhileAMandatoryValueIsEmpty()
        {
            using (var fixture = new PanelFixture())
            {
                fixture.Find<TextBox>(t => t.Text == "BR-100").Text = string.Empty;
                // An empty mandatory Part Number blocks Apply, so the document keeps its old
                // value.
                fixture.ClickApply();

                Assert.Equal("BR-100", fixture.Value(fixture.Bracket, "Part Number"));
            }
        }

        [Fact]
        public void Apply_IsBlockedWhileAListOnlyValueIsOutsideItsList()
        {
            using (var fixture = new PanelFixture())
            {
                // Finish is set in the document itself to a value outside its list, and a refresh
                // that keeps the selection loads it. The edit below is to Part Number, yet Apply
                // still writes nothing because of Finish.
                FindProperty(fixture.App.ActiveDocument, "Finish").Value = "Anodized";
                fixture.Manager.RequestRefresh(applyTheme: false, resetSelection: false);
                fixture.Find<TextBox>(t => t.Text == "BR-100").Text = "BR-101";
                fixture.ClickApply();

                Assert.Equal("BR-100", fixture.Value(fixture.Bracket, "Part Number"));
            }
        }

        [Fact]
        public void LinkedList_OffersTheListOfItsPropertysValue_AndApplies()
        {
            using (var fixture = new PanelFixture())
            {
                // Bracket's Finish is Painted, so Coating offers list 1.
                Assert.NotNull(fixture.Find<ComboBox>(c => c.Items.Cast<object>().Select(i => i.ToString()).SequenceEqual(new[] { "Gloss", "Matt" })));

                fixture.App.HostDocuments.OpenDocument(fixture.Plate);
                fixture.Manager.RequestRefresh(applyTheme: false, resetSelection: true);
                ComboBox finish = fixture.Find<ComboBox>(c => c.Items.Cast<object>().Any(i => i.ToString() == "Raw"));
                // Choosing Raw switches Coating to list 2 before Apply, which is how the
                // single-item Mill list is found. Apply then creates both properties, which Plate
                // lacked.
                finish.SelectedIndex = finish.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("Raw");
                ComboBox coating = fixture.Find<ComboBox>(c => c.Items.Cast<object>().Select(i => i.ToString()).SequenceEqual(new[] { "Mill" }));
                coating.SelectedIndex = 0;
                fixture.ClickApply();

                Assert.Equal("Raw", fixture.Value(fixture.Plate, "Finish"));
                Assert.Equal("Mill", fixture.Value(fixture.Plate, "Coating"));
            }
        }

        [Fact]
        public void CopyAndPaste_CopiesTheValuesIntoAnotherDocument()
        {
            using (var fixture = new PanelFixture())
            {
                fixture.Manager.CopyProperties();
                fixture.App.HostDocuments.OpenDocument(fixture.Plate);
                // Opening Plate makes it active, so the paste targets it. The panel shows the
                // pasted Finish with no refresh call in the test.
                fixture.Manager.PasteProperties();

                Assert.Equal("BR-100", fixture.Value(fixture.Plate, "Part Number"));
                Assert.Equal("Painted", fixture.Value(fixture.Plate, "Finish"));
                Assert.Equal("Painted", fixture.Panel.LoadedValues.DefinedProperties[1].TextValue);
            }
        }

        [Fact]
        public void ComponentScope_ShowsTheSelectedComponent_AndWithTwoShowsWhatVaries_AndAppliesToBoth()
        {
            using (var fixture = new PanelFixture())
            {
                string assembly = Path.Combine(Path.GetDirectoryName(fixture.Bracket), "Frame.iam");
                // Occurrences are listed Bracket then Plate. The collection is indexed from 1, so
                // Occurrences[1] is Bracket:1 and [2] is Plate:1.
                File.WriteAllText(assembly, "[document]\ntype=kAssemblyDocumentObject\n[occurrence Bracket:1]\nfile=Bracket.ipt\n[occurrence Plate:1]\nfile=Plate.ipt\n");
                var frame = (Host.AssemblyDocument)fixture.App.HostDocuments.OpenDocument(assembly);
                fixture.Manager.RequestRefresh(applyTheme: false, resetSelection: true);
                // Index 1 of the segmented toggle switches the panel to component scope, where
                // nothing selected means no document.
                fixture.Find<ThemedSegmentedToggle>(t => true).SelectedIndex = 1;

                Assert.False(fixture.Panel.LoadedValues.HasDocument);

                fixture.App.Select(new object[] { frame.ComponentDefinition.Occurrences[1] });

                Assert.Equal("Bracket.ipt", fixture.Panel.LoadedValues.TargetFileName);
                Assert.Equal(PropertyEditScope.SelectedComponentOccurrence, fixture.Panel.LoadedValues.Scope);

                fixture.App.Select(new object[] { frame.ComponentDefinition.Occurrences[1], frame.ComponentDefinition.Occurrences[2] });

                // With both selected, Part Number differs (BR-100 against PL-200), so its box
                // shows *varies*. A value typed there is applied to each selected component's
                // file.
                fixture.Find<TextBox>(t => t.Text == "*varies*").Text = "FR-1";
                fixture.ClickApply();

                Assert.Equal("FR-1", fixture.Value(fixture.Bracket, "Part Number"));
                Assert.Equal("FR-1", fixture.Value(fixture.Plate, "Part Number"));
            }
        }

        [Fact]
        public void DrawingSelection_ShowsTheSelectedViewsModel()
        {
            using (var fixture = new PanelFixture())
            {
                Inventor._Document bracket = fixture.App.ActiveDocument;
                var drawing = (Inventor.DrawingDocument)fixture.App.Documents.Add(Inventor.DocumentTypeEnum.kDrawingDocumentObject,
                    Path.Combine(fixture.App.FileOptions.TemplatesPath, "Standard.idw"));
                // The drawing becomes the active document, so after the refresh the panel no
                // longer shows Bracket.
                Inventor.DrawingView view = drawing.ActiveSheet.DrawingViews.AddBaseView(bracket, fixture.App.TransientGeometry.CreatePoint2d(10, 10), 1,
                    Inventor.ViewOrientationTypeEnum.kFrontViewOrientation, Inventor.DrawingViewStyleEnum.kHiddenLineDrawingViewStyle);
                fixture.Manager.RequestRefresh(applyTheme: false, resetSelection: true);
                Assert.NotEqual("Bracket.ipt", fixture.Panel.LoadedValues.TargetFileName);

                // Selecting the view shows its model's properties, and clearing the selection
                // returns to the drawing.
                fixture.Manager.NotifyUserSelection(view, null);
                Assert.Equal("Bracket.ipt", fixture.Panel.LoadedValues.TargetFileName);

                fixture.Manager.NotifyUserSelectionCleared();
                Assert.NotEqual("Bracket.ipt", fixture.Panel.LoadedValues.TargetFileName);
            }
        }

        [Fact]
        public void Panel_KeepsTheLightPaletteUnderTheHostsDarkTheme_WhileFreeware()
        {
            using (var fixture = new PanelFixture())
            {
                // The test home holds no licence, so dark mode is not allowed. The host's dark
                // theme is applied, yet the panel keeps the light background.
                Assert.False(PropertyTools.Utilities.LicenseHelper.AllowsCoreDarkMode);

                fixture.App.SetTheme("DarkTheme");
                fixture.Manager.RequestRefresh(applyTheme: true, resetSelection: false);

                Assert.Equal(PropertyTools.Utilities.PanelColors.Light.Background, fixture.Panel.BackColor);
            }
        }
    }
}
