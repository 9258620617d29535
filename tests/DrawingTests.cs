using System.Windows.Forms;
using DrawingModule;
using PropertyTools.Configuration;
using PropertyTools.Modules;
using Xunit;

namespace PropertyTools.Tests
{
    public class DrawingTests
    {
        /// <summary>
        /// Walks the tree depth first, yielding each control before its own children, at any depth;
        /// root itself is never yielded, and a container of type T is yielded and also searched.
        /// </summary>
        internal static IEnumerable<T> All<T>(Control root) where T : Control =>
            root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : Enumerable.Empty<T>()).Concat(All<T>(c)));

        /// <summary>
        /// Matches the whole Text exactly and gives null when nothing matches, so a test that sets
        /// Checked on the result fails with a NullReferenceException once a label changes.
        /// </summary>
        private static T Find<T>(Control root, string text) where T : Control =>
            All<T>(root).FirstOrDefault(c => c.Text == text);

        /// <summary>What the settings dialog does before it shows a module's page.</summary>
        private static void LoadCategories(Control page) =>
            ((DrawingModule.UI.DrawingSettingsPage)page).SetCategories(PropertyToolsConfigurationStore.Load().Categories);

        /// <summary>A ribbon button of the module by its label, a split button's children included.</summary>
        private static ModuleButtonDescriptor ButtonOf(DrawingModule.DrawingModule module, string label) =>
            module.GetRibbonButtons().SelectMany(b => new[] { b }.Concat(b.SplitSubButtons)).Single(b => b.Label == label);

        /// <summary>The host with the start program's templates and the given model file open.</summary>
        private static Host.Application OpenModel(Form mainWindow, string path)
        {
            // TemplatesPath points at the Templates folder beside the test binaries;
            // OpenDrawingOfPlate below sets no TemplatesPath.
            var app = new Host.Application { MainWindow = mainWindow, TemplatesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates") };
            app.HostDocuments.OpenDocument(path);
            return app;
        }

        [Fact]
        public void Module_GivesItsRibbonButtons_AsSplitGroups()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            {
                // The module is driven through its IPropertyToolsModule contract here, rather than
                // through the DrawingModule type as in the other tests.
                IPropertyToolsModule contract = module;
                contract.Initialize(new TestModuleHost(home.Path));

                var buttons = contract.GetRibbonButtons();

                Assert.Equal("Drawing", contract.ModuleId);
                // A split button is its first child; its SplitSubButtons are the others.
                var all = buttons.SelectMany(b => new[] { b }.Concat(b.SplitSubButtons)).ToList();
                // Labels are flattened over every split group and sorted ordinally, so the test
                // fixes the set of six buttons but not their order or grouping.
                Assert.Equal(new[] { "Extent Dimension", "Make drawings", "Make one drawing", "Model Dimensions", "Update drawing resources", "Update views" }, all.Select(b => b.Label).OrderBy(l => l, StringComparer.Ordinal));
                Assert.All(all, b => Assert.NotNull(b.Execute));
                // The second top-level button is the Make drawings split, whose last-used child is
                // kept under this registry value; the MakeDrawings test later reads the same
                // button's preferred child.
                Assert.Equal("LastUsedMakeDrawingButton", buttons[1].PreferredSplitChildRegistryValueName);
            }
        }

        [Fact]
        public void SettingsPage_Save_WritesDrawingConfig_AndANewPageReadsItBack()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            {
                module.Initialize(new TestModuleHost(home.Path));
                // The settings file is expected in the folder given to TestModuleHost.
                string configPath = Path.Combine(home.Path, "Drawing_config.xml");

                // The first page is disposed before a second one is built, so the checks below can
                // pass only if Save wrote the values to disk and a new page read them back.
                using (var page = module.CreateSettingsPage())
                {
                    LoadCategories(page);
                    Find<CheckBox>(page, "Keep drawings open").Checked = true;
                    Find<CheckBox>(page, "Update copied model properties on drawing document save").Checked = true;
                    ((IModuleSettingsPage)page).Save();
                }

                Assert.True(File.Exists(configPath));
                using (var page = module.CreateSettingsPage())
                {
                    LoadCategories(page);
                    Assert.True(Find<CheckBox>(page, "Keep drawings open").Checked);
                    Assert.True(Find<CheckBox>(page, "Update copied model properties on drawing document save").Checked);
                }
            }
        }

        [Fact]
        public void SettingsPage_SavesACategoryDefaultsEdit_ThatOnlyChangesSheetMetalHiddenLines()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var form = new Form())
            {
                // The central configuration defines one category, Plates, matched by the ipt
                // extension; LoadCategories reads it through PropertyToolsConfigurationStore.Load.
                Directory.CreateDirectory(PropertyToolsConfigurationStore.ConfigDirectory);
                File.WriteAllText(PropertyToolsConfigurationStore.ConfigFilePath,
                    "<Config><DocCategory><Categories><Category Name=\"Plates\"><Rule SourceType=\"File extension\" Value=\"ipt\"/></Category></Categories></DocCategory></Config>");
                string configPath = Path.Combine(PropertyToolsConfigurationStore.ConfigDirectory, "Drawing_config.xml");
                var config = new DrawingModuleConfiguration();
                // A stored mapping for Plates gives the defaults dialog an entry to edit; its
                // other fields keep their defaults.
                config.CategoryTemplateMappings.Add(new CategoryTemplateMapping { CategoryName = "Plates" });
                DrawingConfigStore.Save(config, configPath);
                // The module host gets the configuration directory itself, so the
                // Drawing_config.xml written just above is the one the module reads and saves.
                module.Initialize(new TestModuleHost(PropertyToolsConfigurationStore.ConfigDirectory));
                var page = module.CreateSettingsPage();
                LoadCategories(page);
                // The page is shown in a form because WinForms PerformClick raises Click only for
                // a button that can be selected, which needs visible parents.
                form.Controls.Add(page);
                form.Show();

                // The checkbox is private to the defaults dialog, so it is reached by reflection
                // on its field name; the callback runs before the dialog is answered with OK.
                RunAnsweringDialogs(() => Find<Button>(page, "Edit category defaults").PerformClick(), defaults =>
                    ((CheckBox)typeof(DrawingModule.UI.MakeDrawingCategoryDefaultsDialog).GetField("m_sheetMetalHiddenLinesCheckBox",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(defaults)).Checked = false);
                ((IModuleSettingsPage)page).Save();

                // Single also requires that the edit left exactly one mapping, the Plates one,
                // with the flag unchecked in the dialog now stored as false.
                Assert.False(DrawingConfigStore.Load(configPath).CategoryTemplateMappings.Single().SheetMetalHiddenLinesRemoved);
            }
        }

        /// <summary>
        /// Runs a command whose dialogs the test answers: every model file checked in the Make
        /// drawings selection and Start, Rename all for existing drawings, the Make drawing
        /// options (or a category's defaults), the review of proposed changes and the choice of a resource preset with OK,
        /// the question whether to update view labels before a save with Yes; any other window (a
        /// message box) is closed and its text kept.
        /// </summary>
        private static List<string> RunAnsweringDialogs(Action command, Action<Form> prepareOptions = null)
        {
            // Each entry is "window title: text"; an empty list means the command raised no
            // message box.
            var closed = new List<string>();
            // A WinForms timer ticks on the UI thread only while a message loop runs, so the
            // answers happen inside the nested loop of each ShowDialog the command opens; a
            // command that opens no dialog never sees a tick.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // OpenForms is copied first because answering or closing a form removes it
                    // from the collection during the loop. Modeless forms of other types, such as
                    // the test's own main window, are left alone.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form is DrawingModule.UI.BatchDrawingSelectionDialog)
                        {
                            // Nodes are checked three levels deep: roots, their children and
                            // grandchildren; a child is reached twice, which only sets Checked
                            // again.
                            foreach (TreeNode node in All<TreeView>(form).Single().Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())))
                                node.Checked = true;
                            // Single requires exactly one Start button in the selection dialog.
                            All<Button>(form).Single(b => b.Text == "Start").PerformClick();
                        }
                        else if (form is DrawingModule.UI.FileCollisionDialog)
                            All<Button>(form).Single(b => b.Text == "Rename all").PerformClick();
                        else if (form is DrawingModule.UI.DrawingActionReviewDialog || form.Text == "Update drawing resources")
                            form.DialogResult = DialogResult.OK;
                        else if (form.Text == "View label updates pending")
                            form.DialogResult = DialogResult.Yes;
                        else if (form is DrawingModule.UI.MakeDrawingOptionsDialog || form is DrawingModule.UI.MakeDrawingCategoryDefaultsDialog)
                        {
                            prepareOptions?.Invoke(form);
                            // Setting DialogResult on a modal form closes it and makes its
                            // ShowDialog return that value.
                            form.DialogResult = DialogResult.OK;
                        }
                        else if (form.Modal)
                        {
                            // Mono's message box draws its text itself and keeps it in a field.
                            closed.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(form));
                            // Closing a modal form ends its ShowDialog with Cancel, so the command
                            // goes on as if the message box had been dismissed. Where the field is
                            // missing, GetValue is skipped and only the title and ": " are
                            // recorded.
                            form.Close();
                        }
                    }
                };
                // The timer starts before the command because the command runs synchronously and
                // returns only after all of its dialogs are closed.
                timer.Start();
                command();
            }

            return closed;
        }

        [Fact]
        public void MakeOneDrawing_OnAPart_GivesADrawingWithItsViewsAndDimensions()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                string partPath = Path.Combine(home.Path, "Plate.ipt");
                // The plate's range box is 20 along X, 8 along Y and 1 along Z.
                File.WriteAllText(partPath, "[document]\ntype=kPartDocumentObject\n[part]\nrangemin=0,0,0\nrangemax=20,8,1\n");
                var app = OpenModel(mainWindow, partPath);
                module.Initialize(new TestModuleHost(home.Path, app));
                var makeOneDrawing = ButtonOf(module, "Make one drawing");

                var messages = RunAnsweringDialogs(makeOneDrawing.Execute);

                Assert.Empty(messages);
                // After the command, the new drawing is the active document.
                var drawing = Assert.IsType<Host.DrawingDocument>(app.ActiveDocument);
                var sheet = drawing.HostActiveSheet;
                // Exactly two views, Front then ISO, in that order.
                Assert.Equal(new[] { "Front", "ISO" }, sheet.HostViews.Cast<Host.DrawingView>().Select(v => v.Name));
                var front = sheet.HostViews.Cast<Host.DrawingView>().First();
                // The front view must have a positive scale and lie wholly inside the sheet
                // horizontally.
                Assert.True(front.Scale > 0 && front.Left > 0 && front.Left + front.Width < sheet.Width);
                // The two extents 20 and 8 of the range box must each appear as a linear
                // dimension, compared within 1e-6.
                Assert.Contains(sheet.HostDimensions.HostGeneralDimensions.Cast<Host.LinearGeneralDimension>(), d => Math.Abs(d.ModelValue - 20) < 1e-6);
                Assert.Contains(sheet.HostDimensions.HostGeneralDimensions.Cast<Host.LinearGeneralDimension>(), d => Math.Abs(d.ModelValue - 8) < 1e-6);
            }
        }

        [Fact]
        public void MakeOneDrawing_OnAnAssembly_AddsAPartsListRowPerComponent_AndTheOtherPartsSheet()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                // Two pins give three occurrences: Base:1, Pin:1 and Pin:2.
                var app = OpenModel(mainWindow, WriteFrameAssembly(home.Path, 2));
                module.Initialize(new TestModuleHost(home.Path, app));

                var messages = RunAnsweringDialogs(ButtonOf(module, "Make one drawing").Execute,
                    options => Find<CheckBox>(options, "Place other part views").Checked = true);

                Assert.Empty(messages);
                var drawing = Assert.IsType<Host.DrawingDocument>(app.ActiveDocument);
                var partsList = drawing.HostSheets.Cast<Host.Sheet>().SelectMany(s => s.HostPartsLists.Cast<Host.PartsList>()).Single();
                // One parts list in the whole drawing, with a row for each distinct part: the base
                // occurs once and gives "1|1", the two pin occurrences give "2|2".
                Assert.Equal(new[] { "1|1", "2|2" }, partsList.HostRows.Cast<Host.PartsListRow>().Select(r => r.Cells[0].Value + "|" + r.Cells[1].Value));
                var otherParts = drawing.HostSheets.Cast<Host.Sheet>().Single(s => s.Name.StartsWith("Other parts", StringComparison.Ordinal));
                Assert.Contains(otherParts.HostViews.Cast<Host.DrawingView>(), v => v.Model.DisplayName == "Pin.ipt");
            }
        }

        /// <summary>An assembly Frame.iam of a base plate and the given number of pins; returns its path.</summary>
        private static string WriteFrameAssembly(string folder, int pins)
        {
            // The base is 30 by 2 by 20 and each pin 1 by 6 by 1.
            File.WriteAllText(Path.Combine(folder, "Base.ipt"), "[document]\ntype=kPartDocumentObject\n[part]\nrangemin=0,0,0\nrangemax=30,2,20\n");
            File.WriteAllText(Path.Combine(folder, "Pin.ipt"), "[document]\ntype=kPartDocumentObject\n[part]\nrangemin=0,0,0\nrangemax=1,6,1\n");
            // Sixteen values, a 4 by 4 identity matrix, so every occurrence sits at the origin.
            string identity = "\ntransform=1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1\n";
            string path = Path.Combine(folder, "Frame.iam");
            // The base is grounded and the pins follow as Pin:1 to Pin:pins; with pins of 0 the
            // assembly holds the base alone.
            File.WriteAllText(path, "[document]\ntype=kAssemblyDocumentObject\n[occurrence Base:1]\nfile=Base.ipt" + identity + "grounded=true\n" +
                string.Concat(Enumerable.Range(1, pins).Select(i => "[occurrence Pin:" + i + "]\nfile=Pin.ipt" + identity)));
            return path;
        }

        /// <summary>A profile part (one with a G_L length) whose range box runs from the origin to rangeMax; returns its path.</summary>
        private static string WriteProfilePart(string folder, string name, int length, string rangeMax)
        {
            string path = Path.Combine(folder, name);
            // G_L is written to the user-defined property set and is independent of rangeMax, so a
            // part may declare a length of 2000 while its box is only 200 long.
            File.WriteAllText(path, "[document]\ntype=kPartDocumentObject\n[propertyset Inventor User Defined Properties]\nG_L=" + length + "\n[part]\nrangemin=0,0,0\nrangemax=" + rangeMax + "\n");
            return path;
        }

        /// <summary>A part, and a drawing of it whose only view has the given name and no dimensions.</summary>
        private static Host.Application OpenDrawingOfPlate(string folder, Form mainWindow, string viewName, string extra = "")
        {
            // This host gets no TemplatesPath, unlike OpenModel.
            var app = new Host.Application { MainWindow = mainWindow };
            File.WriteAllText(Path.Combine(folder, "Plate.ipt"), "[document]\ntype=kPartDocumentObject\n[part]\nrangemin=0,0,0\nrangemax=20,8,1\n");
            // Extra text goes into the sheet section before the view, so it can add sheet keys or
            // whole sections such as a parts list or title block definition.
            File.WriteAllText(Path.Combine(folder, "Plate.idw"), "[document]\ntype=kDrawingDocumentObject\n[sheet Sheet:1]\nsize=kA3DrawingSheetSize\n" + extra +
                "[view " + viewName + "]\nmodel=Plate.ipt\norientation=10764\ncenter=20,15\nscale=1\n");
            app.HostDocuments.OpenDocument(Path.Combine(folder, "Plate.idw"));
            return app;
        }

        /// <summary>Runs the named button on the drawing of a plate with its only view selected; returns the sheet.</summary>
        private static Host.Sheet RunOnTheSelectedViewOfAPlate(string label)
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                var app = OpenDrawingOfPlate(home.Path, mainWindow, "VIEW1");
                var sheet = ((Host.DrawingDocument)app.ActiveDocument).HostActiveSheet;
                // The view is selected before the module is initialized, so the command finds it
                // as the current selection.
                app.Select(new object[] { sheet.HostViews.Cast<Host.DrawingView>().Single() });
                module.Initialize(new TestModuleHost(home.Path, app));

                // The sheet is returned after the module and form are disposed and is inspected
                // only as data.
                Assert.Empty(RunAnsweringDialogs(ButtonOf(module, label).Execute));
                return sheet;
            }
        }

        [Fact]
        public void ExtentDimension_OnTheSelectedView_AddsItsWidthAndHeight()
        {
            var sheet = RunOnTheSelectedViewOfAPlate("Extent Dimension");

            // Rounded to six places and sorted, the dimensions are exactly the plate's 8 and 20.
            Assert.Equal(new[] { 8.0, 20.0 }, sheet.HostDimensions.HostGeneralDimensions.Cast<Host.LinearGeneralDimension>().Select(d => Math.Round(d.ModelValue, 6)).OrderBy(v => v));
        }

        [Fact]
        public void UpdateViews_RenamesABaseViewToItsPartsListPosition()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                // A bare part file is enough for the first parts list row.
                File.WriteAllText(Path.Combine(home.Path, "Base.ipt"), "[document]\ntype=kPartDocumentObject\n");
                // In the parts list Plate.ipt is row 2, so its view named "Pos 7" should become
                // "Pos 2".
                var app = OpenDrawingOfPlate(home.Path, mainWindow, "Pos 7", "[partslist]\nposition=41,6.6\nrow1=1|1|||Base.ipt\nrow2=2|1|||Plate.ipt\n");
                var view = ((Host.DrawingDocument)app.ActiveDocument).HostActiveSheet.HostViews.Cast<Host.DrawingView>().Single();
                module.Initialize(new TestModuleHost(home.Path, app));

                var messages = RunAnsweringDialogs(ButtonOf(module, "Update views").Execute);

                Assert.Empty(messages);
                Assert.Equal("Pos 2", view.Name);
            }
        }

        [Theory]
        [InlineData(true, "New", new[] { "", "Ann" })]
        [InlineData(false, "Old", new[] { "Ann" })]
        public void UpdateDrawingResources_AppliesThePresetsTitleBlockBorderAndSheetSize_KeepingPromptValues(bool applyTitleBlock, string titleBlock, string[] prompts)
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                var app = OpenDrawingOfPlate(home.Path, mainWindow, "VIEW1",
                    "titleblock=Old\nprompts=Ann\n[titleblockdefinition Old]\nprompts=Drawn by\n");
                // The template holds two definitions, title block New with prompts Title and Drawn
                // by and border Wide, plus an A2 landscape sheet of 59.4 by 42.
                File.WriteAllText(Path.Combine(home.Path, "A2.idw"), "[document]\ntype=kDrawingDocumentObject\n" +
                    "[titleblockdefinition New]\nwidth=20\nheight=6\nprompts=Title|Drawn by\n[borderdefinition Wide]\nmargin=2\n" +
                    "[sheet Sheet:1]\nsize=kA2DrawingSheetSize\norientation=kLandscapePageOrientation\nwidth=59.4\nheight=42\n");
                var config = new DrawingModuleConfiguration();
                config.UpdateDrawingResourcePresets.Add(new UpdateDrawingResourcePreset
                {
                    Name = "A2", TemplatePath = "A2.idw", TitleBlockDefinitionName = "New", BorderDefinitionName = "Wide",
                    ApplyTitleBlock = applyTitleBlock, ApplyBorder = true, ApplySheetSize = true, UpdateStyles = true,
                });
                DrawingConfigStore.Save(config, Path.Combine(home.Path, "Drawing_config.xml"));
                module.Initialize(new TestModuleHost(home.Path, app));

                // The preset choice dialog is answered by its title "Update drawing resources" in
                // RunAnsweringDialogs.
                var messages = RunAnsweringDialogs(ButtonOf(module, "Update drawing resources").Execute);

                // The one message box has the title "Drawing" and reports the applied preset.
                Assert.Equal("Drawing: Preset 'A2' applied.", Assert.Single(messages));
                var sheet = ((Host.DrawingDocument)app.ActiveDocument).HostActiveSheet;
                // Sheet size and width come from the template's sheet because ApplySheetSize is
                // set.
                Assert.Equal((Inventor.DrawingSheetSizeEnum.kA2DrawingSheetSize, 59.4), (sheet.Size, sheet.Width));
                // With ApplyTitleBlock false the old block stays; the border is Wide in both cases
                // because ApplyBorder is set.
                Assert.Equal((titleBlock, "Wide"), (sheet.TitleBlock?.Definition.Name, sheet.Border.Definition.Name));
                var promptBoxes = ((Host.TitleBlockDefinition)sheet.TitleBlock.Definition).HostSketch.HostTextBoxes.Cast<Host.TextBox>().ToList();
                // With the new block, its Title prompt is empty and Drawn by keeps Ann, giving ""
                // and "Ann"; with the old block, its single Drawn by prompt keeps Ann.
                Assert.Equal(prompts, promptBoxes.Select(box => sheet.TitleBlock.GetResultText(box)));
            }
        }

        [Fact]
        public void SavingADrawing_OffersTheViewLabelUpdates_AsTheSettingsSay()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                File.WriteAllText(Path.Combine(home.Path, "Base.ipt"), "[document]\ntype=kPartDocumentObject\n");
                var app = OpenDrawingOfPlate(home.Path, mainWindow, "Pos 7", "[partslist]\nposition=41,6.6\nrow1=1|1|||Base.ipt\nrow2=2|1|||Plate.ipt\n");
                // CheckViewLabelPosOnSave on makes the save handler offer the label updates.
                DrawingConfigStore.Save(new DrawingModuleConfiguration { CheckViewLabelPosOnSave = true }, Path.Combine(home.Path, "Drawing_config.xml"));
                var host = new TestModuleHost(home.Path, app);
                module.Initialize(host);

                // RaiseSaving imitates the host's save event; the pending-updates question is
                // answered Yes by RunAnsweringDialogs.
                var messages = RunAnsweringDialogs(() => host.RaiseSaving(app.ActiveDocument));

                Assert.Empty(messages);
                // As in the Update views test, Plate.ipt is parts list row 2, so "Pos 7" becomes
                // "Pos 2".
                Assert.Equal("Pos 2", ((Host.DrawingDocument)app.ActiveDocument).HostActiveSheet.HostViews.Cast<Host.DrawingView>().Single().Name);
            }
        }

        [Fact]
        public void BatchProgress_CountsSkippedRowsAsSkipped_NotFailed()
        {
            using (var dialog = new DrawingModule.UI.BatchProgressDialog(new Host.Application()))
            {
                // Three rows are added; the default and empty arguments leave their other details
                // blank.
                foreach (string name in new[] { "A.ipt", "B.ipt", "C.ipt" })
                    dialog.AddItem(new DrawingModule.UI.BatchDocumentInfo("/m/" + name, name, "1", default, "", "Generic part"), "");

                dialog.UpdateItem(0, "Complete", "/m/A.idw", null, true);
                dialog.UpdateItem(1, "Skipped", errorMessage: "Template not found or missing.");
                dialog.UpdateItem(2, "Failed", errorMessage: "Could not open source document.");
                // Each status counts once: A Complete, B Skipped and C Failed give 1 of 3
                // complete, 1 failed and 1 skipped.
                dialog.MarkComplete();

                // Find searches by the expected text, so the assertion holds only if a label shows
                // exactly that summary.
                Assert.Equal("1/3 complete, 1 failed, 1 skipped", Find<Label>(dialog, "1/3 complete, 1 failed, 1 skipped")?.Text);
            }
        }

        [Fact]
        public void MakeDrawings_OnAnAssembly_SavesADrawingBesideEachModel()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                // One pin gives two distinct parts, Base.ipt and Pin.ipt, both in the home folder.
                var app = OpenModel(mainWindow, WriteFrameAssembly(home.Path, 1));
                module.Initialize(new TestModuleHost(home.Path, app));

                var messages = RunAnsweringDialogs(ButtonOf(module, "Make drawings").Execute);

                // Messages are joined so that a failure prints them all.
                Assert.Equal("", string.Join(" / ", messages));
                Assert.True(File.Exists(Path.Combine(home.Path, "Base.idw")));
                Assert.True(File.Exists(Path.Combine(home.Path, "Pin.idw")));
                // The split button now starts on the child last used.
                Assert.Equal("Drawing:Drawing:MakeDrawings", module.GetRibbonButtons()[1].PreferredSplitChildInternalName);
                // No drawing the batch made stays open in the host afterwards.
                Assert.DoesNotContain(app.HostDocuments.HostItems, d => d.FullFileName.EndsWith(".idw", StringComparison.Ordinal));
            }
        }

        [Fact]
        public void MakeDrawings_WithADrawingAlreadyBesideAModel_RenamesTheNewOne()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                var app = OpenModel(mainWindow, WriteFrameAssembly(home.Path, 1));
                // A drawing already sits where the batch would save the base's drawing; the
                // collision dialog is answered Rename all.
                File.WriteAllText(Path.Combine(home.Path, "Base.idw"), "[document]\ntype=kDrawingDocumentObject\n");
                module.Initialize(new TestModuleHost(home.Path, app));

                var messages = RunAnsweringDialogs(ButtonOf(module, "Make drawings").Execute);

                Assert.Equal("", string.Join(" / ", messages));
                // The existing file is left byte for byte as written.
                Assert.Equal("[document]\ntype=kDrawingDocumentObject\n", File.ReadAllText(Path.Combine(home.Path, "Base.idw")));
                Assert.True(File.Exists(Path.Combine(home.Path, "Base_2.idw")));
            }
        }

        [Fact]
        public void MakeOneDrawing_OnAnOpenAssemblyDrawing_AddsTheProposedSheets()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                var app = OpenModel(mainWindow, WriteFrameAssembly(home.Path, 1));
                module.Initialize(new TestModuleHost(home.Path, app));
                var makeOneDrawing = ButtonOf(module, "Make one drawing");
                // The first run uses the default options, which place no other part views.
                RunAnsweringDialogs(makeOneDrawing.Execute);
                var drawing = Assert.IsType<Host.DrawingDocument>(app.ActiveDocument);
                Assert.DoesNotContain(drawing.HostSheets.Cast<Host.Sheet>(), s => s.Name.StartsWith("Other parts", StringComparison.Ordinal));

                // The drawing's own preset scales, written with a trailing separator, give the scales.
                drawing.StylesManager.ActiveStandardStyle.PresetScales = "1:1; 1:2; ";
                var messages = RunAnsweringDialogs(makeOneDrawing.Execute, options =>
                {
                    Find<CheckBox>(options, "Place other part views").Checked = true;
                    // The combo box is found by its DefinedInDrawing item, the choice that takes
                    // scales from the drawing.
                    All<ComboBox>(options).Single(c => c.Items.Contains("DefinedInDrawing")).SelectedItem = "DefinedInDrawing";
                });

                Assert.Equal("", string.Join(" / ", messages));
                // The second run works on the drawing that is already open instead of making a new
                // one.
                Assert.Same(drawing, app.ActiveDocument);
                var otherParts = drawing.HostSheets.Cast<Host.Sheet>().Where(s => s.Name.StartsWith("Other parts", StringComparison.Ordinal)).ToList();
                // Distinct allows a part to have several views on these sheets; both parts must
                // appear.
                Assert.Equal(new[] { "Base.ipt", "Pin.ipt" }, otherParts.SelectMany(s => s.HostViews.Cast<Host.DrawingView>()).Where(v => v.Model is Host.PartDocument).Select(v => v.Model.DisplayName).Distinct().OrderBy(n => n));
            }
        }

        [Fact]
        public void MakeOneDrawing_OnAnOpenAssemblyDrawing_ReplacesTheViewOfAProfileReplacedAtItsPosition()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                // Two profile parts of the same size, so only the file, not the geometry, tells
                // them apart.
                foreach (string name in new[] { "Beam.ipt", "Rail.ipt" })
                    WriteProfilePart(home.Path, name, 2000, "8,4,200");
                File.WriteAllText(Path.Combine(home.Path, "Rack.iam"), "[document]\ntype=kAssemblyDocumentObject\n[occurrence Rail:1]\nfile=Rail.ipt\ntransform=1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1\n");
                // The rail has taken the beam's place in the parts list, and the profile view of the beam is still there.
                string drawingPath = Path.Combine(home.Path, "Rack.idw");
                // The drawing's parts list already names Rail.ipt at row 1, while the Profiles
                // sheet still shows Beam.ipt in view Pos 1.
                File.WriteAllText(drawingPath, "[document]\ntype=kDrawingDocumentObject\n[sheet Sheet:1]\nsize=kA3DrawingSheetSize\n[view Front]\nmodel=Rack.iam\norientation=10764\ncenter=20,15\nscale=1\n" +
                    "[partslist]\nposition=40,28\nrow1=1|1|||Rail.ipt\n[sheet Profiles:1]\nsize=kA3DrawingSheetSize\n[view Pos 1]\nmodel=Beam.ipt\norientation=10764\ncenter=20,15\nscale=1\n");
                // OpenModel is given the drawing itself, so the command starts on an open assembly
                // drawing.
                var app = OpenModel(mainWindow, drawingPath);
                module.Initialize(new TestModuleHost(home.Path, app));

                var messages = RunAnsweringDialogs(ButtonOf(module, "Make one drawing").Execute, options => Find<CheckBox>(options, "Make individual profile views").Checked = true);

                Assert.Equal("", string.Join(" / ", messages));
                var profileModels = ((Host.DrawingDocument)app.ActiveDocument).HostSheets.Cast<Host.Sheet>().Where(s => s.Name.StartsWith("Profiles", StringComparison.Ordinal))
                    .SelectMany(s => s.HostViews.Cast<Host.DrawingView>()).Select(v => v.Model.DisplayName).ToList();
                // The view at position 1 must now show the rail, and no view of the beam may
                // remain.
                Assert.Contains("Rail.ipt", profileModels);
                Assert.DoesNotContain("Beam.ipt", profileModels);
            }
        }

        [Fact]
        public void ModelDimensions_RetrievesTheSelectedViewsModelDimensions()
        {
            var sheet = RunOnTheSelectedViewOfAPlate("Model Dimensions");

            var dimensions = sheet.HostDimensions.HostGeneralDimensions.Cast<Host.LinearGeneralDimension>().ToList();
            // Every dimension on the sheet must come from the model, and the values are again the
            // plate's 8 and 20.
            Assert.All(dimensions, d => Assert.True(d.IsModelDimension));
            Assert.Equal(new[] { 8.0, 20.0 }, dimensions.Select(d => Math.Round(d.ModelValue, 6)).OrderBy(v => v));
        }

        [Fact]
        public void MakeOneDrawing_OnASheetMetalPart_AddsItsFlatPattern()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                string partPath = Path.Combine(home.Path, "Bracket.ipt");
                // A sheet metal part 0.2 thick that already has a flat pattern.
                File.WriteAllText(partPath, "[document]\ntype=kPartDocumentObject\n[part]\nrangemin=0,0,0\nrangemax=12,5,0.2\nsheetmetal=true\nflatpattern=true\n");
                var app = OpenModel(mainWindow, partPath);
                module.Initialize(new TestModuleHost(home.Path, app));

                var messages = RunAnsweringDialogs(ButtonOf(module, "Make one drawing").Execute);

                Assert.Empty(messages);
                var views = ((Host.DrawingDocument)app.ActiveDocument).HostSheets.Cast<Host.Sheet>().SelectMany(s => s.HostViews.Cast<Host.DrawingView>()).ToList();
                // The flat pattern view may be on any sheet of the drawing.
                Assert.Contains(views, v => v.IsFlatPatternView);
            }
        }

        [Fact]
        public void MakeOneDrawing_OnAnAssemblyWithAPresentation_AddsThePresentationSheet()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                var app = OpenModel(mainWindow, WriteFrameAssembly(home.Path, 1));
                // The presentation file shares the assembly's base name and holds one exploded
                // view.
                File.WriteAllText(Path.Combine(home.Path, "Frame.ipn"), "[document]\ntype=kPresentationDocumentObject\n[explodedview Explosion1]\n");
                module.Initialize(new TestModuleHost(home.Path, app));

                var messages = RunAnsweringDialogs(ButtonOf(module, "Make one drawing").Execute,
                    options => Find<CheckBox>(options, "Create presentation sheet").Checked = true);

                Assert.Equal("", string.Join(" / ", messages));
                var drawing = Assert.IsType<Host.DrawingDocument>(app.ActiveDocument);
                var presentation = drawing.HostSheets.Cast<Host.Sheet>().Single(s => s.Name.StartsWith("Presentation", StringComparison.Ordinal));
                Assert.Contains(presentation.HostViews.Cast<Host.DrawingView>(), v => v.Model is Host.PresentationDocument);
            }
        }

        [Fact]
        public void MakeOneDrawing_OnAProfileTallerThanItsCell_ScalesItsViewsDownToFit()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                // The post declares G_L 20 and its box is 2 by 20 by 2, tall along Y.
                var app = OpenModel(mainWindow, WriteProfilePart(home.Path, "Post.ipt", 20, "2,20,2"));
                module.Initialize(new TestModuleHost(home.Path, app));

                // At the preset scale the section is twice as tall as the sheet's cell.
                Assert.Equal("", string.Join(" / ", RunAnsweringDialogs(ButtonOf(module, "Make one drawing").Execute,
                    options => Find<CheckBox>(options, "Create side view").Checked = true)));

                var profiles = ((Host.DrawingDocument)app.ActiveDocument).HostSheets.Cast<Host.Sheet>().Single(s => s.Name.StartsWith("Profiles", StringComparison.Ordinal));
                // The profile view gets the position name Pos 1.
                Assert.Contains(profiles.HostViews.Cast<Host.DrawingView>(), v => v.Name == "Pos 1");
            }
        }

        [Fact]
        public void MakeOneDrawing_OnAProfilePart_PutsItsBrokenViewsOnAProfilesSheet()
        {
            using (var home = new TestHome())
            using (var module = new DrawingModule.DrawingModule())
            using (var mainWindow = new Form())
            {
                // Box 8 by 4 by 200 with G_L 2000, so the two lengths can be told apart.
                var app = OpenModel(mainWindow, WriteProfilePart(home.Path, "Beam.ipt", 2000, "8,4,200"));
                module.Initialize(new TestModuleHost(home.Path, app));

                // The profile is extruded along Z: its front view is the section, its side view the length.
                var messages = RunAnsweringDialogs(ButtonOf(module, "Make one drawing").Execute,
                    options => Find<CheckBox>(options, "Create side view").Checked = true);

                Assert.Equal("", string.Join(" / ", messages));
                var sheets = ((Host.DrawingDocument)app.ActiveDocument).HostSheets.Cast<Host.Sheet>().ToList();
                // The profile sheet is the only sheet in the drawing.
                var profiles = Assert.Single(sheets);
                Assert.StartsWith("Profiles", profiles.Name);
                // Exactly one view carries break operations.
                var broken = Assert.Single(profiles.HostViews.Cast<Host.DrawingView>(), v => v.HostBreakOperations.Count > 0);
                // The length dimension on the broken view measures 200, the box's Z extent, not
                // the G_L value of 2000.
                Assert.Contains(profiles.HostDimensions.HostGeneralDimensions.Cast<Host.LinearGeneralDimension>(), d => d.ViewName == broken.Name && Math.Abs(d.ModelValue - 200) < 1e-6);
            }
        }
    }
}
