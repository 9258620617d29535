/*
 * Tests the tools module end to end, with each test run under a private HOME from TestHome. A
 * module is loaded through a TestModuleHost, with a configuration file if the test gives one. The
 * test then checks the module's ribbon buttons or settings page, or runs a button against
 * documents built in a Host.Application. Helpers build parts of a given size, a Top.iam assembly
 * and a mated assembly. PumpUntil runs the message loop while dialogs and background work finish,
 * and Answer<T> closes modal dialogs from a timer. Results are read back from the documents, the
 * saved configuration and the files written under the temporary home.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Inventor;
using PropertyTools.Modules;
using ToolsModule;
using ToolsModule.UI;
using Xunit;
using Form = System.Windows.Forms.Form;

namespace PropertyTools.Tests
{
    public class ToolsTests
    {
        /// <summary>Where the module keeps its configuration: Tools_config.xml in the add-in's configuration folder.</summary>
        private static string ConfigPath(string configDirectory) => System.IO.Path.Combine(configDirectory, "Tools_config.xml");

        /// <summary>
        /// Initialize runs before the configuration is written. The tests therefore rely on the
        /// module reading its settings from the file after initialization. With a null config no
        /// file is written, which is the case the no-edit save test depends on.
        /// </summary>
        private static ToolsModuleMain LoadModule(string configDirectory, ToolsModuleConfiguration config = null, Inventor.Application app = null, TestModuleHost host = null)
        {
            var module = new ToolsModuleMain();
            // A caller-supplied host is kept so the test can raise events such as saving on the
            // same instance the module was initialized with.
            host ??= new TestModuleHost(configDirectory, app);
            module.Initialize(host);
            if (config != null)
                ToolsConfigStore.Save(config, ConfigPath(configDirectory));
            return module;
        }

        /// <summary>
        /// Searches depth first, in child order. A control of type T whose name does not match is
        /// still searched, so matches nested inside it are found. Returns null when nothing
        /// matches.
        /// </summary>
        internal static T Find<T>(Control root, string accessibleName) where T : Control =>
            root.Controls.Cast<Control>().Select(c => c is T t && t.AccessibleName == accessibleName ? t : Find<T>(c, accessibleName)).FirstOrDefault(c => c != null);

        [Fact]
        public void RibbonButtons_FollowTheirOptions()
        {
            using var home = new TestHome();
            var config = new ToolsModuleConfiguration();
            // Two features are switched off so the test can check that their buttons disappear
            // while the other buttons stay.
            config.PlaceFromTabs.Enabled = false;
            config.CopyWithMates.Enabled = false;
            using var module = LoadModule(home.Path, config);

            var names = module.GetRibbonButtons().Select(b => b.Label).ToList();

            Assert.DoesNotContain("Place from tabs", names);
            Assert.DoesNotContain("Copy with mates", names);
            Assert.Contains("Export PNG", names);
            Assert.Contains("Edit with mates", names);
            Assert.Contains("AutoSize", names);
        }

        [Fact]
        public void SettingsSave_KeepsMatesOptionsAndTheStoredVaultScheme()
        {
            using var home = new TestHome();
            var config = new ToolsModuleConfiguration();
            // The whole options object is replaced, so InsertOffsetCentimeters = 3 must survive a
            // save made from a page where only another checkbox changed.
            config.CopyWithMates = new CopyWithMatesOptions { Enabled = false, InsertOffsetCentimeters = 3 };
            config.EditWithMates.Enabled = false;
            config.CreateIndependent.DefaultVaultSchemeName = "Parts";
            config.AutoSize.ParameterNameX = "LengthX";
            using var module = LoadModule(home.Path, config);

            using Control page = module.CreateSettingsPage();
            // Only this checkbox is edited. Every other stored value asserted below must come
            // through the save unchanged.
            Find<CheckBox>(page, "Enable Place from tabs").Checked = false;
            ((IModuleSettingsPage)page).Save();

            var saved = ToolsConfigStore.Load(ConfigPath(home.Path));
            Assert.False(saved.PlaceFromTabs.Enabled);
            Assert.False(saved.CopyWithMates.Enabled);
            Assert.Equal(3, saved.CopyWithMates.InsertOffsetCentimeters);
            Assert.False(saved.EditWithMates.Enabled);
            Assert.Equal("Parts", saved.CreateIndependent.DefaultVaultSchemeName);
            Assert.Equal("LengthX", saved.AutoSize.ParameterNameX);
        }

        [Fact]
        public void SettingsSave_WithoutEditsLeavesTheFileAlone()
        {
            using var home = new TestHome();
            using var module = LoadModule(home.Path);

            using Control page = module.CreateSettingsPage();
            ((IModuleSettingsPage)page).Save();

            // No configuration was written and nothing was edited, so Save must not create the
            // file.
            Assert.False(File.Exists(ConfigPath(home.Path)));
        }
    
        /// <summary>
        /// RangeMin is the zero vector and RangeMax is (x, y, z), so the part's box measures
        /// exactly x by y by z. For example, 5, 3, 1 gives the 5/3/1 AutoSize values asserted
        /// later. The saved part stays the application's active document.
        /// </summary>
        private static string SavePart(Host.Application app, string folder, string name, double x, double y, double z, double mass = 0)
        {
            var part = (Host.PartDocument)app.HostDocuments.AddDocument(DocumentTypeEnum.kPartDocumentObject);
            part.RangeMin = new double[3];
            part.RangeMax = new[] { x, y, z };
            part.Mass = mass;
            string path = System.IO.Path.Combine(folder, name + ".ipt");
            part.SaveAs(path, false);
            return path;
        }

        private static Host.AssemblyDocument NewAssembly(Host.Application app, string folder, params string[] parts)
        {
            // Each part is added with a fresh matrix from CreateMatrix. The file name is fixed as
            // Top.iam, so one assembly per folder, and the PNG export expects Top.png.
            var assembly = (Host.AssemblyDocument)app.HostDocuments.AddDocument(DocumentTypeEnum.kAssemblyDocumentObject);
            foreach (string part in parts)
                assembly.ComponentDefinition.Occurrences.Add(part, app.TransientGeometry.CreateMatrix());
            assembly.SaveAs(System.IO.Path.Combine(folder, "Top.iam"), false);
            return assembly;
        }

        private static List<Host.ComponentOccurrence> Occurrences(Host.AssemblyDocument assembly) =>
            assembly.HostDefinition.HostOccurrences.Cast<Host.ComponentOccurrence>().ToList();

        /// <summary>
        /// Returns quietly on timeout rather than failing. The assertions that follow are what
        /// catch a condition that never became true. With a condition of false it simply pumps for
        /// the full interval.
        /// </summary>
        private static void PumpUntil(Func<bool> done, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>Answers the next modal dialog of type T (after an optional step on it) with the result.</summary>
        private static System.Windows.Forms.Timer Answer<T>(DialogResult result, Action<T> step = null) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread. Its ticks still fire while a modal
            // dialog runs its own message loop inside Execute, so the timer must be started before
            // Execute is called.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (_, _) =>
            {
                // Only visible forms count. The last one opened is taken, so an older hidden or
                // parent form of the same type is not answered.
                T form = System.Windows.Forms.Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // The timer is stopped before the step runs, so one timer answers exactly one
                // dialog.
                timer.Stop();
                step?.Invoke(form);
                // Setting DialogResult on a modal form closes it, and ShowDialog returns this
                // value to the module.
                form.DialogResult = result;
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Single throws if the label is missing or appears twice, so a disabled button fails here
        /// rather than later.
        /// </summary>
        private static ModuleButtonDescriptor ButtonOf(ToolsModuleMain module, string label) => module.GetRibbonButtons().Single(b => b.Label == label);

        [Fact]
        public void PlaceFromTabs_PlacesTheChosenDocumentGroundedAtTheOrigin()
        {
            using var home = new TestHome();
            var app = new Host.Application();
            // Bracket is opened but not placed. It should be offered by the dialog because it is
            // an open document, not part of the assembly.
            string bracket = SavePart(app, home.Path, "Bracket", 2, 1, 1);
            Host.AssemblyDocument assembly = NewAssembly(app, home.Path, SavePart(app, home.Path, "Plate", 5, 5, 1));
            using var module = LoadModule(home.Path, app: app);
            // The title is set after the module loads. The dialog is expected to show it in place
            // of the file name.
            app.Documents.Cast<Document>().Single(d => d.FullFileName == bracket).PropertySets["Summary Information"]["Title"].Value = "Bracket title";

            ButtonOf(module, "Place from tabs").Execute();
            // No timer answers this dialog and Execute has already returned, so the dialog is
            // modeless and is found in OpenForms.
            PlaceFromTabsDialog dialog = System.Windows.Forms.Application.OpenForms.OfType<PlaceFromTabsDialog>().Single();
            Assert.Contains(DrawingTests.All<Label>(dialog), label => label.Text == "Bracket title");
            Find<CheckBox>(dialog, "Ground placed component at origin").Checked = true;
            // Placement happens while the dialog is open. The test waits for a second occurrence
            // that is grounded.
            PumpUntil(() => Occurrences(assembly).Count == 2 && Occurrences(assembly)[1].Grounded);
            // Keeps pumping for a fixed time before the command is stopped.
            PumpUntil(() => false, 900);
            // Stopping the active command is what should close and dispose the dialog.
            app.HostCommandManager.StopActiveCommand();
            PumpUntil(() => dialog.IsDisposed);
            var occurrences = Occurrences(assembly);

            Assert.True(dialog.IsDisposed);
            Assert.Equal(bracket, occurrences[1].ReferencedDocument.FullFileName);
            Assert.True(occurrences[1].Grounded);
            Assert.Equal(0, occurrences[1].Transformation.Translation.X);
        }

        [Fact]
        public void PlaceFromTabs_FlushesThePlacedComponentToTheOriginPlanes()
        {
            using var home = new TestHome();
            var app = new Host.Application();
            SavePart(app, home.Path, "Bracket", 2, 1, 1);
            Host.AssemblyDocument assembly = NewAssembly(app, home.Path, SavePart(app, home.Path, "Plate", 5, 5, 1));
            using var module = LoadModule(home.Path, app: app);

            ButtonOf(module, "Place from tabs").Execute();
            using PlaceFromTabsDialog dialog = System.Windows.Forms.Application.OpenForms.OfType<PlaceFromTabsDialog>().Single();
            Find<CheckBox>(dialog, "Create origin flush constraints on placed component").Checked = true;
            // Three flush constraints are expected, one for each origin plane. Without the ground
            // option the placed occurrence must stay ungrounded.
            PumpUntil(() => assembly.ComponentDefinition.Constraints.Count == 3);

            Assert.Equal(3, assembly.ComponentDefinition.Constraints.OfType<FlushConstraint>().Count(c => c.OccurrenceOne == Occurrences(assembly)[1]));
            Assert.False(Occurrences(assembly)[1].Grounded);
        }

        [Fact]
        public void ExportPng_SavesTheActiveViewAtTheChosenWidth()
        {
            using var home = new TestHome();
            var app = new Host.Application();
            NewAssembly(app, home.Path, SavePart(app, home.Path, "Plate", 5, 5, 1));
            var config = new ToolsModuleConfiguration();
            config.ExportPng.TargetFolder = System.IO.Path.Combine(home.Path, "png");
            config.ExportPng.WidthPixels = 600;
            using var module = LoadModule(home.Path, config, app);
            // Only the options dialog is answered below, so this call is made before Execute.
            ExportPngReportDialog.SetSuppressedPublic(true);

            using (Answer<ExportPngOptionsDialog>(DialogResult.OK))
                ButtonOf(module, "Export PNG").Execute();

            using var image = System.Drawing.Image.FromFile(System.IO.Path.Combine(home.Path, "png", "Top.png"));
            Assert.Equal(600, image.Width);
            // A 600-pixel width is expected to give a 400-pixel height for this view.
            Assert.Equal(400, image.Height);
        }

        [Fact]
        public void ReplaceWithSelected_ReplacesEveryOccurrenceOfTheFirstSelection()
        {
            using var home = new TestHome();
            var app = new Host.Application();
            string plate = SavePart(app, home.Path, "Plate", 5, 5, 1);
            string bracket = SavePart(app, home.Path, "Bracket", 2, 1, 1);
            // Occurrences 0 and 1 reference Plate and occurrence 2 references Bracket. Selecting 0
            // and then 2 should turn every Plate occurrence into Bracket.
            Host.AssemblyDocument assembly = NewAssembly(app, home.Path, plate, plate, bracket);
            var occurrences = Occurrences(assembly);
            assembly.HostSelectSet.Select(occurrences[0]);
            assembly.HostSelectSet.Select(occurrences[2]);
            using var module = LoadModule(home.Path, app: app);

            using (Answer<ReplaceConfirmationDialog>(DialogResult.OK))
                ButtonOf(module, "Replace with selected").Execute();
            assembly.Save();

            Assert.All(occurrences, o => Assert.Equal(bracket, o.ReferencedDocument.FullFileName));
            // The assembly is saved before this check, so the file on disk must no longer refer to
            // the old part at all.
            Assert.DoesNotContain("Plate.ipt", System.IO.File.ReadAllText(assembly.FullFileName));
        }

        [Fact]
        public void AutoSize_WritesTheBoxIntoParametersAndDeactivateRemovesThem()
        {
            using var home = new TestHome();
            var app = new Host.Application();
            SavePart(app, home.Path, "Plate", 5, 3, 1);
            var part = (Host.PartDocument)app.ActiveDocument;
            using var module = LoadModule(home.Path, app: app);

            ButtonOf(module, "AutoSize").Execute();
            UserParameters parameters = part.ComponentDefinition.Parameters.UserParameters;
            Assert.Equal(new[] { 5.0, 3.0, 1.0 }, new[] { "AutoSizeX", "AutoSizeY", "AutoSizeZ" }.Select(n => Convert.ToDouble(parameters[n].Value)));
            Assert.True(parameters["AutoSizeX"].ExposedAsProperty);
            // The tuple's second value is expected to change to false after deactivation, while
            // the first stays true.
            Assert.Equal((true, true), module.GetAutoSizeInfo(part));

            module.DeactivateAutoSize(part);

            // Deactivation removes all three user parameters, not only their values.
            Assert.Equal(0, parameters.Count);
            Assert.Equal((true, false), module.GetAutoSizeInfo(part));
        }

        [Fact]
        public void AutoSize_RecomputesOnSaveOnlyWhenTheDocumentChanged()
        {
            using var home = new TestHome();
            var app = new Host.Application();
            SavePart(app, home.Path, "Plate", 5, 3, 1);
            var part = (Host.PartDocument)app.ActiveDocument;
            var host = new TestModuleHost(home.Path, app);
            using var module = LoadModule(home.Path, app: app, host: host);
            module.RunAutoSize(part);
            Parameter x = part.ComponentDefinition.Parameters.UserParameters["AutoSizeX"];
            // The box grows in X from 5 to 8. Whether that reaches the parameter depends only on
            // the Dirty flag at save time.
            part.RangeMax = new[] { 8.0, 3, 1 };

            // The document is not marked changed, so saving must keep the old 5.
            part.Dirty = false;
            host.RaiseSaving(part);
            Assert.Equal(5.0, Convert.ToDouble(x.Value));

            part.Dirty = true;
            // The document is now dirty, so saving recomputes X to 8.
            host.RaiseSaving(part);
            Assert.Equal(8.0, Convert.ToDouble(x.Value));
        }

        [Fact]
        public void MassToCustomProperty_WritesTheFormattedMassOnSave()
        {
            using var home = new TestHome();
            var app = new Host.Application();
            SavePart(app, home.Path, "Plate", 5, 3, 1, mass: 1.5);
            var part = (Host.PartDocument)app.ActiveDocument;
            var config = new ToolsModuleConfiguration();
            // With Unit = "gram", a mass of 1.5 is expected to become 1500. With Decimals = 0, no
            // fraction is shown.
            config.MassToCustomProperty = new MassToCustomPropertyOptions { Enabled = true, Unit = "gram", Decimals = 0 };
            var host = new TestModuleHost(home.Path, app);
            using var module = LoadModule(home.Path, config, app, host);

            host.RaiseSaving(part);

            // The expected text is built with the same "F0" format the decimal count implies,
            // followed by the unit symbol.
            Assert.Equal(1500.ToString("F0") + " g", part.PropertySets["Inventor User Defined Properties"]["Mass"].Value);
        }

        /// <summary>The Vault stand-in's settings file in the test's application-data folder, with the given schemes.</summary>
        private static string WriteVaultSchemes(string home, string lines)
        {
            // The folder sits under XDG_CONFIG_HOME as set by TestHome, so each test has its own
            // schemes file.
            string path = System.IO.Path.Combine(home, ".config", "VaultStandIn", "NumberingSchemes.txt");
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, lines);
            return path;
        }

        [Fact]
        public void CreateIndependent_CopiesTheComponentUnderTheNextVaultNumber()
        {
            using var home = new TestHome();
            // The test expects the "Parts" scheme to yield P-0007 and then store 8 as its next
            // number.
            string schemes = WriteVaultSchemes(home.Path, "Parts;P-;4;7\n");
            var app = new Host.Application();
            string plate = SavePart(app, home.Path, "Plate", 5, 3, 1);
            // A drawing next to the part points at it. The copy should get its own drawing,
            // rewritten to reference P-0007.ipt.
            System.IO.File.WriteAllText(System.IO.Path.ChangeExtension(plate, ".idw"),
                "[document]\ntype=kDrawingDocumentObject\n[sheet Sheet:1]\n[view VIEW1]\nmodel=" + plate + "\n");
            Host.AssemblyDocument assembly = NewAssembly(app, home.Path, plate);
            assembly.HostSelectSet.Select(Occurrences(assembly)[0]);
            var config = new ToolsModuleConfiguration();
            config.CreateIndependent.UseVaultNumberingByDefault = true;
            config.CreateIndependent.DefaultVaultSchemeName = "Parts";
            using var module = LoadModule(home.Path, config, app);

            using (Answer<CreateIndependentDialog>(DialogResult.OK))
                ButtonOf(module, "Create independent").Execute();

            string copy = System.IO.Path.Combine(home.Path, "P-0007.ipt");
            Assert.True(System.IO.File.Exists(copy));
            Assert.Equal(copy, Occurrences(assembly)[0].ReferencedDocument.FullFileName);
            Assert.Contains("Parts;P-;4;8", System.IO.File.ReadAllText(schemes));
            Assert.Contains("P-0007.ipt", System.IO.File.ReadAllText(System.IO.Path.ChangeExtension(copy, ".idw")));
            // The copied drawing is also expected to be opened in the application.
            Assert.Contains(app.HostDocuments.HostItems, d => d.FullFileName == System.IO.Path.ChangeExtension(copy, ".idw"));
        }

        [Fact]
        public void SettingsPage_ListsTheVaultSchemesWhenTheListOpens()
        {
            using var home = new TestHome();
            WriteVaultSchemes(home.Path, "Parts;P-;4;7\nAssemblies;A-;4;1\n");
            using var module = LoadModule(home.Path, app: new Host.Application());
            using Control page = module.CreateSettingsPage();
            // Forces the window handles to be created so the combo can run its drop-down handling.
            page.CreateControl();
            ComboBox combo = Find<ComboBox>(page, "Default Vault numbering scheme");

            // OnDropDown is protected, so reflection is the only way here to raise DropDown
            // without a real mouse click.
            typeof(ComboBox).GetMethod("OnDropDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(combo, new object[] { EventArgs.Empty });
            // The list fills after the drop-down opens rather than at once, hence the wait. Three
            // items are expected: the default entry plus the two schemes.
            PumpUntil(() => combo.Items.Count == 3);

            Assert.Equal(new[] { "(Vault default)", "Parts", "Assemblies" }, combo.Items.Cast<string>());
        }

        private static Host.AssemblyDocument MatedAssembly(Host.Application app, string folder)
        {
            Host.AssemblyDocument assembly = NewAssembly(app, folder, SavePart(app, folder, "Plate", 5, 5, 1), SavePart(app, folder, "Bracket", 2, 1, 1));
            var occurrences = Occurrences(assembly);
            object Plane(Host.ComponentOccurrence o)
            {
                // The third work plane of each part definition is used as the mating face.
                o.CreateGeometryProxy(o.Definition.WorkPlanes[3], out object proxy);
                return proxy;
            }
            // The Bracket occurrence is mated to the Plate with a "1 mm" offset. The later tests
            // check for this offset expression being copied or edited.
            assembly.ComponentDefinition.Constraints.AddMateConstraint(Plane(occurrences[1]), Plane(occurrences[0]), "1 mm");
            // The Bracket occurrence is left selected because both mate tools act on the
            // selection.
            assembly.HostSelectSet.Select(occurrences[1]);
            return assembly;
        }

        [Fact]
        public void CopyWithMates_CopiesTheOccurrenceWithItsConstraints()
        {
            using var home = new TestHome();
            var app = new Host.Application();
            Host.AssemblyDocument assembly = MatedAssembly(app, home.Path);
            using var module = LoadModule(home.Path, app: app);

            ButtonOf(module, "Copy with mates").Execute();
            assembly.Save();

            var occurrences = Occurrences(assembly);
            Assert.Equal(3, occurrences.Count);
            // The copy must reference the same part document as the source, not a new file.
            Assert.Equal(occurrences[1].ReferencedDocument, occurrences[2].ReferencedDocument);
            // Single fails if the copy has no mate or more than one.
            var copied = Assert.Single(assembly.ComponentDefinition.Constraints.OfType<MateConstraint>(), c => c.OccurrenceOne == occurrences[2]);
            Assert.Equal("1 mm", copied.Offset.Expression);
            Assert.Contains(occurrences[2].Name, System.IO.File.ReadAllText(assembly.FullFileName));
        }

        [Fact]
        public void EditWithMates_AppliesAValueAndOffersEditOrRestoreForAnIllegalOne()
        {
            using var home = new TestHome();
            var app = new Host.Application();
            Host.AssemblyDocument assembly = MatedAssembly(app, home.Path);
            Parameter offset = assembly.ComponentDefinition.Constraints.OfType<MateConstraint>().Single().Offset;
            using var dialog = new EditWithMatesDialog(assembly, Occurrences(assembly)[1], app);
            dialog.Show();
            DataGridView grid = dialog.Controls.OfType<DataGridView>().Single();
            // Column 2 of row 0 is the mate's offset value. A change to the cell is applied
            // straight to the constraint's parameter.
            DataGridViewCell cell = grid[2, 0];

            cell.Value = "3 mm";
            Assert.Equal("3 mm", offset.Expression);

            using (Answer<IllegalValueDialog>(IllegalValueDialog.EditResult))
                cell.Value = "abc";
            PumpUntil(() => grid.IsCurrentCellInEditMode);
            Assert.True(grid.IsCurrentCellInEditMode);
            Assert.Equal("abc", cell.Value);
            // Leaves edit mode before the next illegal value is entered.
            grid.CancelEdit();

            using (Answer<IllegalValueDialog>(IllegalValueDialog.RestoreResult))
                cell.Value = "xyz";
            PumpUntil(() => Equals(cell.Value, "3 mm"));
            Assert.Equal("3 mm", cell.Value);
            Assert.Equal("3 mm", offset.Expression);
        }
    }
}
