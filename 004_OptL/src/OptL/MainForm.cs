/*
 * Main window that turns zipped bulletin archives into a template of option levels. The user picks
 * an instrument and adds bulletins; ProcessingForm parses each one into a DBParser, which is kept
 * in the Tag of a list row. The user may also type forward points into the first column. Writing a
 * template hands those DBParsers, the instrument and a TemplateBuilder over the shipped template
 * to the chosen generator. The generators' settings are loaded from XML on start and saved on
 * close.
 */
namespace OptL
{
    using A_IOZ;
    using MT4Tools;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;

    public class MainForm : Form
    {
        /// <summary>The MT4 template shipped beside the program.</summary>
        internal static string TemplatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "OptL.tpl");

        /// <summary>The generators' settings, kept from one run to the next.</summary>
        internal static string SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OptL", "Settings.xml");

        private IContainer components = null;
        private ItemSorter itemSorter = new ItemSorter();
        private Label InstrumentLabel;
        internal ComboBox InstrumentComboBox;
        private Button AddButton;
        internal ListView BulletinListView;
        private ColumnHeader ForwardPointsColumn;
        private ColumnHeader FileNameColumn;
        private ColumnHeader LevelDateColumn;
        private ColumnHeader DateColumn;
        private ColumnHeader TypeColumn;
        private Label GeneratorLabel;
        internal ComboBox GeneratorComboBox;
        private PropertyGrid SettingsGrid;
        private Button TemplateButton;
        internal CheckBox SpotCheckBox;

        public MainForm()
        {
            // InitializeComponent runs first so the SelectedIndexChanged handlers are wired before
            // the binding and SelectedIndex below; setting SelectedIndex to 0 thereby fills
            // SettingsGrid with the first generator.
            this.InitializeComponent();
            this.InstrumentComboBox.DisplayMember = "ForexName";
            this.InstrumentComboBox.DataSource = CurrencyInfo.AvailableCurrencyInfoList;
            // The generator list is fixed here; the settings file stores each one under its type
            // name, e.g. an element named IOZ, and a missing element leaves its defaults.
            this.GeneratorComboBox.Items.AddRange(new object[] { new IOZ(), new ClassicOptionLevelsGenerator2() });
            this.GeneratorComboBox.SelectedIndex = 0;
            this.BulletinListView.ListViewItemSorter = this.itemSorter;
            if (File.Exists(SettingsPath))
            {
                XmlDocument settings = new XmlDocument();
                settings.Load(SettingsPath);
                foreach (LevelsGenerator2 generator in this.GeneratorComboBox.Items)
                {
                    XmlElement element = settings.DocumentElement[generator.GetType().Name];
                    if (element != null)
                        generator.LoadSettings(element);
                }
            }
        }

        private CurrencyInfo Instrument
        {
            get { return (CurrencyInfo)this.InstrumentComboBox.SelectedItem; }
        }

        private LevelsGenerator2 Generator
        {
            get { return (LevelsGenerator2)this.GeneratorComboBox.SelectedItem; }
        }

        /// <summary>
        /// Loads the bulletin archives for the chosen instrument and adds one row per bulletin.
        /// </summary>
        internal void AddBulletins(string[] fileNames)
        {
            using (ProcessingForm form = new ProcessingForm())
            {
                // Bulletins are parsed for the selected instrument only, and rows are added only
                // if the dialog returns OK.
                form.Start(fileNames, new[] { this.Instrument });
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                foreach (DBParser db in form.Result)
                {
                    // Column 0, forward points, starts empty; the row's Tag keeps the DBParser
                    // that WriteTemplate and the label edit read back.
                    ListViewItem item = new ListViewItem(new[] { "", db.FileName, db.LevelDate.ToShortDateString(), db.Date.ToShortDateString(), db.BulletinType });
                    item.Tag = db;
                    this.BulletinListView.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Writes the shipped template with the chosen generator's levels of the listed bulletins,
        /// and the generator's additional files beside it.
        /// </summary>
        internal void WriteTemplate(string path)
        {
            XmlDocument document = new XmlDocument();
            // The shipped template is read fresh on each write, so levels from an earlier write
            // are not carried into the next.
            document.Load(new TemplateReader(TemplatePath));
            TemplateBuilder builder = new TemplateBuilder(document, this.Instrument, this.SpotCheckBox.Checked);
            var dbs = this.BulletinListView.Items.Cast<ListViewItem>().Select(i => (DBParser)i.Tag).ToList();
            // The foreach runs GenerateTemplate to its end before WritesTemplate is checked, so
            // every level added through the builder is in the document when written; extra files
            // go beside the chosen path even if the template is not written.
            foreach (LevelsGeneratorAdditionalFile file in this.Generator.GenerateTemplate(dbs, this.Instrument, builder))
                File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(path), file.Name), file.Data);
            if (this.Generator.WritesTemplate)
                TemplateWriter.Write(document, path);
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Бюллетени (*.zip)|*.zip";
                dialog.Multiselect = true;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    this.AddBulletins(dialog.FileNames);
            }
        }

        private void TemplateButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Шаблоны MT4 (*.tpl)|*.tpl";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // Only TemplateNotFound is caught and reported with the missing object's name; any
                // other failure propagates from the click handler.
                try
                {
                    this.WriteTemplate(dialog.FileName);
                }
                catch (TemplateNotFound ex)
                {
                    MessageBox.Show(this, "В шаблоне нет объекта " + ex.TemplateName, "Шаблон", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void InstrumentComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The loaded bulletins hold only the sections of the instrument they were loaded for.
            this.BulletinListView.Items.Clear();
        }

        private void GeneratorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SettingsGrid.SelectedObject = this.Generator;
        }

        /// <summary>
        /// Column 0 holds the bulletin's forward points for the chosen instrument: an empty text
        /// clears them, a text that is not a number is refused.
        /// </summary>
        private void BulletinListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // Label is null when the user cancels or leaves the text unchanged, so the stored
            // value stays as it is.
            if (e.Label == null)
                return;
            ListViewItem item = this.BulletinListView.Items[e.Item];
            DBParser db = (DBParser)item.Tag;
            decimal value;
            // decimal.TryParse uses the current culture, so whether "12,5" or "12.5" is accepted
            // depends on the system separator; text that fails leaves the stored value untouched.
            if (e.Label.Trim().Length == 0)
                db.ForwardPoints[this.Instrument.ForexName] = null;
            else if (decimal.TryParse(e.Label, out value))
                db.ForwardPoints[this.Instrument.ForexName] = value;
            // The edit is always cancelled and the text rewritten from the stored value, so a
            // refused entry shows the previous number and a cleared one shows empty, as a null
            // decimal? formats as "".
            e.CancelEdit = true;
            item.Text = db.ForwardPoints[this.Instrument.ForexName].ToString();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            XmlDocument settings = new XmlDocument();
            // The root is rebuilt on each close with one child per generator, named by its type,
            // the same names the constructor looks up.
            settings.AppendChild(settings.CreateElement("Settings"));
            foreach (LevelsGenerator2 generator in this.GeneratorComboBox.Items)
                generator.SaveSettings((XmlElement)settings.DocumentElement.AppendChild(settings.CreateElement(generator.GetType().Name)));
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            settings.Save(SettingsPath);
        }

        private void BulletinListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            this.itemSorter.SortColumn = e.Column;
            this.BulletinListView.Sort();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; LabelEdit on BulletinListView lets the user edit only the item text,
        /// which is column 0, the forward points.
        /// </summary>
        private void InitializeComponent()
        {
            this.InstrumentLabel = new System.Windows.Forms.Label();
            this.InstrumentComboBox = new System.Windows.Forms.ComboBox();
            this.AddButton = new System.Windows.Forms.Button();
            this.BulletinListView = new System.Windows.Forms.ListView();
            this.ForwardPointsColumn = new System.Windows.Forms.ColumnHeader();
            this.FileNameColumn = new System.Windows.Forms.ColumnHeader();
            this.LevelDateColumn = new System.Windows.Forms.ColumnHeader();
            this.DateColumn = new System.Windows.Forms.ColumnHeader();
            this.TypeColumn = new System.Windows.Forms.ColumnHeader();
            this.GeneratorLabel = new System.Windows.Forms.Label();
            this.GeneratorComboBox = new System.Windows.Forms.ComboBox();
            this.SettingsGrid = new System.Windows.Forms.PropertyGrid();
            this.TemplateButton = new System.Windows.Forms.Button();
            this.SpotCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // InstrumentLabel
            // 
            this.InstrumentLabel.Location = new System.Drawing.Point(12, 15);
            this.InstrumentLabel.Name = "InstrumentLabel";
            this.InstrumentLabel.Size = new System.Drawing.Size(80, 13);
            this.InstrumentLabel.TabIndex = 0;
            this.InstrumentLabel.Text = "Инструмент";
            // 
            // InstrumentComboBox
            // 
            this.InstrumentComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.InstrumentComboBox.Location = new System.Drawing.Point(98, 12);
            this.InstrumentComboBox.Name = "InstrumentComboBox";
            this.InstrumentComboBox.Size = new System.Drawing.Size(150, 21);
            this.InstrumentComboBox.TabIndex = 1;
            this.InstrumentComboBox.SelectedIndexChanged += new System.EventHandler(this.InstrumentComboBox_SelectedIndexChanged);
            // 
            // AddButton
            // 
            this.AddButton.Location = new System.Drawing.Point(264, 10);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new System.Drawing.Size(150, 23);
            this.AddButton.TabIndex = 2;
            this.AddButton.Text = "Добавить бюллетени";
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // BulletinListView
            // 
            this.BulletinListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ForwardPointsColumn,
            this.FileNameColumn,
            this.LevelDateColumn,
            this.DateColumn,
            this.TypeColumn});
            this.BulletinListView.FullRowSelect = true;
            this.BulletinListView.LabelEdit = true;
            this.BulletinListView.Location = new System.Drawing.Point(12, 39);
            this.BulletinListView.Name = "BulletinListView";
            this.BulletinListView.Size = new System.Drawing.Size(560, 250);
            this.BulletinListView.TabIndex = 3;
            this.BulletinListView.UseCompatibleStateImageBehavior = false;
            this.BulletinListView.View = System.Windows.Forms.View.Details;
            this.BulletinListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.BulletinListView_AfterLabelEdit);
            this.BulletinListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.BulletinListView_ColumnClick);
            // 
            // ForwardPointsColumn
            // 
            this.ForwardPointsColumn.Text = "Forward points";
            this.ForwardPointsColumn.Width = 90;
            // 
            // FileNameColumn
            // 
            this.FileNameColumn.Text = "Файл";
            this.FileNameColumn.Width = 180;
            // 
            // LevelDateColumn
            // 
            this.LevelDateColumn.Text = "Дата уровней";
            this.LevelDateColumn.Width = 100;
            // 
            // DateColumn
            // 
            this.DateColumn.Text = "Дата бюллетеня";
            this.DateColumn.Width = 100;
            // 
            // TypeColumn
            // 
            this.TypeColumn.Text = "Тип";
            this.TypeColumn.Width = 80;
            // 
            // GeneratorLabel
            // 
            this.GeneratorLabel.Location = new System.Drawing.Point(12, 301);
            this.GeneratorLabel.Name = "GeneratorLabel";
            this.GeneratorLabel.Size = new System.Drawing.Size(80, 13);
            this.GeneratorLabel.TabIndex = 4;
            this.GeneratorLabel.Text = "Генератор";
            // 
            // GeneratorComboBox
            // 
            this.GeneratorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GeneratorComboBox.Location = new System.Drawing.Point(98, 298);
            this.GeneratorComboBox.Name = "GeneratorComboBox";
            this.GeneratorComboBox.Size = new System.Drawing.Size(200, 21);
            this.GeneratorComboBox.TabIndex = 5;
            this.GeneratorComboBox.SelectedIndexChanged += new System.EventHandler(this.GeneratorComboBox_SelectedIndexChanged);
            // 
            // SettingsGrid
            // 
            this.SettingsGrid.Location = new System.Drawing.Point(12, 325);
            this.SettingsGrid.Name = "SettingsGrid";
            this.SettingsGrid.Size = new System.Drawing.Size(560, 150);
            this.SettingsGrid.TabIndex = 6;
            // 
            // TemplateButton
            // 
            this.TemplateButton.Location = new System.Drawing.Point(422, 481);
            this.TemplateButton.Name = "TemplateButton";
            this.TemplateButton.Size = new System.Drawing.Size(150, 23);
            this.TemplateButton.TabIndex = 7;
            this.TemplateButton.Text = "Создать шаблон";
            this.TemplateButton.UseVisualStyleBackColor = true;
            this.TemplateButton.Click += new System.EventHandler(this.TemplateButton_Click);
            // 
            // SpotCheckBox
            // 
            this.SpotCheckBox.Location = new System.Drawing.Point(316, 484);
            this.SpotCheckBox.Name = "SpotCheckBox";
            this.SpotCheckBox.Size = new System.Drawing.Size(100, 17);
            this.SpotCheckBox.TabIndex = 8;
            this.SpotCheckBox.Text = "Спот";
            this.SpotCheckBox.UseVisualStyleBackColor = true;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 516);
            this.Controls.Add(this.InstrumentLabel);
            this.Controls.Add(this.InstrumentComboBox);
            this.Controls.Add(this.AddButton);
            this.Controls.Add(this.BulletinListView);
            this.Controls.Add(this.GeneratorLabel);
            this.Controls.Add(this.GeneratorComboBox);
            this.Controls.Add(this.SettingsGrid);
            this.Controls.Add(this.SpotCheckBox);
            this.Controls.Add(this.TemplateButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Опционные уровни";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);

        }
    }
}
