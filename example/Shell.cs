// The example host: the shortest stand-in for the host shell that loads the map module. It creates the
// root work item, registers the stand-in host services, shows a shell form with the workspaces and UI
// extension sites the module uses, loads the module and opens a model database.
using System;
using System.IO;
using System.Windows.Forms;
using CABDevExpress.UIElements;
using DevExpress.XtraBars.Ribbon;
using GeoAPI.Geometries;
using LANNOLOR.Welrilio.CSEditors.Interface.Services;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.DataModule.SQLite;
using LANNOLOR.Welrilio.Flooding;
using LANNOLOR.Welrilio.Flooding.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.Navigator.Interface.Services;
using LANNOLOR.Welrilio.Symbology.Interface.Services;
using LANNOLOR.Welrilio.Tools.Interface.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.CompositeUI.WinForms;
using NetTopologySuite.IO;

namespace MapViewHost
{
    /// <summary>
    /// The shell form: a ribbon, the main workspace, a side workspace and a status bar.
    /// </summary>
    public class Shell : Form
    {
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();

        public Shell()
        {
            Text = "Map view host";
            Width = 1280;
            Height = 860;

            var mainWorkspace = new DeckWorkspace { Dock = DockStyle.Fill };
            var sideWorkspace = new DeckWorkspace { Dock = DockStyle.Right, Width = 300 };
            var ribbon = new RibbonControl();
            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);
            Controls.Add(mainWorkspace);
            Controls.Add(sideWorkspace);
            Controls.Add(ribbon);
            Controls.Add(statusStrip);

            RootWorkItem = new WorkItem();
            RootWorkItem.Services.Get<IUIElementAdapterFactoryCatalog>(true).RegisterFactory(new RibbonUIAdapterFactory());
            foreach (var page in new[] { "Map", "Select", "Edit", "Flooding2DDomain", "Flooding2DSpatialData" })
            {
                var ribbonPage = new RibbonPage(page);
                ribbon.Pages.Add(ribbonPage);
                RootWorkItem.UIExtensionSites.RegisterSite(page + "Page", ribbonPage);
            }

            var viewPage = new RibbonPage("View");
            var viewGroup = new RibbonPageGroup("Views");
            ribbon.Pages.Add(viewPage);
            viewPage.Groups.Add(viewGroup);
            RootWorkItem.UIExtensionSites.RegisterSite("CommonViewGroup", viewGroup);
            RootWorkItem.UIExtensionSites.RegisterSite("RibbonQuickAccessToolbar", ribbon.Toolbar);
            RootWorkItem.UIExtensionSites.RegisterSite("RibbonApplicationMenu", ribbon.ApplicationMenu);
            RootWorkItem.Workspaces.Add(mainWorkspace, "ShellMdiContentWorkspace");
            RootWorkItem.Workspaces.Add(sideWorkspace, "DockManagerWorkspace");

            var modelChoice = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            modelChoice.Items.AddRange(new object[] { "CS", "WD" });
            modelChoice.SelectedIndexChanged += (s, e) => SetActiveModel(modelChoice.SelectedIndex == 1 ? MUModelOption.WaterDistribution : MUModelOption.CSharp);
            statusStrip.Items.Add(new ToolStripStatusLabel("Active model:"));
            statusStrip.Items.Add(modelChoice);
            var open = new ToolStripButton("Open database...");
            open.Click += (s, e) =>
            {
                using (var dialog = new OpenFileDialog { Filter = "Model database (*.sqlite;*.sql)|*.sqlite;*.sql" })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        OpenDatabase(dialog.FileName);
                }
            };
            statusStrip.Items.Add(open);
            ModelChoice = modelChoice;
            RootWorkItem.Items.Add(this);
        }

        public WorkItem RootWorkItem { get; }

        public SqliteDataSource DataSource { get; private set; }

        public SqliteDataTableContainer DataTables { get; private set; }

        public FloodingService Flooding { get; private set; }

        private ToolStripComboBox ModelChoice { get; }

        /// <summary>
        /// Registers the host's services, loads the map module and opens the model database.
        /// </summary>
        public void Start(string database, MUModelOption model)
        {
            DataSource = new SqliteDataSource(DatabaseFile(database));
            DataTables = new SqliteDataTableContainer(DataSource, RootWorkItem) { ActiveModel = model };
            Flooding = new FloodingService(RootWorkItem);
            var services = RootWorkItem.Services;
            services.Add<IDataSourceSpatiaLite>(DataSource);
            services.Add<IDataTableContainer>(DataTables);
            services.Add<ILogService>(new ConsoleLogService());
            services.Add<IFloodingService>(Flooding);
            services.Add<ISetupDataAccessor>(new SetupDataAccessor());
            services.Add<ISymbologyDataAccessor>(new SymbologyDataAccessor());
            services.Add<ICsEditorAccessor>(new CsEditorAccessor());
            services.Add<IBookmarkToolService>(new BookmarkToolService(RootWorkItem));

            RootWorkItem.Items.AddNew<LANNOLOR.Welrilio.MapView.Module>().Load();
            LoadFloodingData();
            OpenDatabase(null);
            ModelChoice.SelectedIndex = model == MUModelOption.WaterDistribution ? 1 : 0;
        }

        /// <summary>
        /// Opens the model database, or another one when a file is given (closing the project first, as the shell
        /// does), telling the modules before and after as the data module does.
        /// </summary>
        public void OpenDatabase(string database)
        {
            var args = new DbChangeEventArgs(DBTypes.SpatiaLite, InvokeReason.DataBaseChanged);
            if (database != null)
            {
                RootWorkItem.EventTopics["topic://Shell/ProjectClosing"].Fire(this, EventArgs.Empty, null, PublicationScope.Global);
                RootWorkItem.EventTopics["DataBaseChanging"].Fire(this, args, null, PublicationScope.Global);
                DataSource.FileName = DatabaseFile(database);
            }

            DataSource.OpenDatabase();
            RootWorkItem.EventTopics["DataBaseChanged"].Fire(this, args, null, PublicationScope.Global);
            Flooding.RaiseFloodingDataReady();
        }

        /// <summary>
        /// Loads the project's 2D flooding data afresh as the flooding module does: a grid definition and a mesh
        /// definition (two arcs enclosing the sewer network and a local area marker) over the sample area. The map
        /// takes the new data when it next hears that the database changed.
        /// </summary>
        public void LoadFloodingData()
        {
            Flooding.Reset();
            var grid = Flooding.GridDefinition;
            grid.Easting = 500050;
            grid.Northing = 6200050;
            grid.UpperRightEasting = 500650;
            grid.UpperRightNorthing = 6200450;
            var reader = new WKTReader();
            var mesh = Flooding.MeshDefinition;
            mesh.Arcs.AddArc("Arc_1", GeometryWrap.Wrap(reader.Read("LINESTRING(500050 6200050, 500050 6200450, 500650 6200450)")), 0);
            mesh.Arcs.AddArc("Arc_2", GeometryWrap.Wrap(reader.Read("LINESTRING(500650 6200450, 500650 6200050, 500050 6200050)")), 0);
            mesh.PolygonIdentifiers.AddIdentifier("Area_1", (IPoint)GeometryWrap.Wrap(reader.Read("POINT(500350 6200250)")));
        }

        /// <summary>
        /// The SQLite file of the database: a SQL script is first loaded into a new file.
        /// </summary>
        private static string DatabaseFile(string database)
        {
            if (!database.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
                return database;
            var file = Path.Combine(Path.GetTempPath(), "MapViewHost-" + Guid.NewGuid().ToString("N") + ".sqlite");
            SqliteDataSource.CreateDatabaseFromScript(database, file);
            return file;
        }

        /// <summary>
        /// Makes the model active and tells the modules, as the shell's model choice does.
        /// </summary>
        public void SetActiveModel(MUModelOption model)
        {
            if (DataTables == null || DataTables.ActiveModel == model)
                return;
            DataTables.ActiveModel = model;
            RootWorkItem.EventTopics["topic://Shell/ActiveModelChanged"].Fire(this,
                new LANNOLOR.Flooding.Interface.DataModule.DataEventArgs<MUModelOption>(model), null, PublicationScope.Global);
        }

        [EventSubscription("StatusUpdate", ThreadOption.UserInterface)]
        public void OnStatusUpdate(object sender, StatusInfoEventArgs e)
        {
            _status.Text = e.Text;
        }
    }
}
