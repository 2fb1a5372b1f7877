// Stand-in for the host's flooding module: the 2D overland data of the project in memory (grid and mesh
// definitions, boundaries) with its change events; grids are laid out and meshes triangulated with NetTopologySuite.
namespace LANNOLOR.Welrilio.Flooding
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using GeoAPI.Geometries;
    using LANNOLOR.Flooding.Interface.DataModule;
    using LANNOLOR.Welrilio.Flooding.Interface.Services;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using Microsoft.Practices.CompositeUI;
    using NetTopologySuite.Geometries;

    /// <summary>The flooding service: data, undo grouping, mesh generation, and map redraw requests.</summary>
    public class FloodingService : IFloodingService, IFloodingManager
    {
        private const string MapViewLayers = "LANNOLOR.Welrilio.MapView.Interface.Services.IMapViewLayers";
        private FloodingData _data;

        /// <param name="workItem">The host's root work item, where the map registers its layer service.</param>
        public FloodingService(WorkItem workItem = null)
        {
            WorkItem = workItem;
            _data = new FloodingData(UndoManager);
        }

        public event EventHandler<EventArgs<IFloodingDataContainer>> FloodingDataReady;

        public WorkItem WorkItem { get; set; }

        public FloodingData Data => _data;

        public IFloodingDataContainer FloodingDataContainer => _data;

        public IGridDefinition GridDefinition => _data.GridContainer.GridDefinition;

        public IMeshDefinition MeshDefinition => _data.MdfContainer.MeshDefinition;

        public IM21Container M21Container => _data.M21Container;

        public IM21FMContainer M21FMContainer => _data.M21FMContainer;

        public IMdfContainer MdfContainer => _data.MdfContainer;

        public IFloodingUndoManager FloodingUndoManager => UndoManager;

        public IFloodingManager FloodingManager => this;

        public IMeshGenerator MeshGenerator { get; } = new MeshGenerator();

        internal FloodingUndoManager UndoManager { get; } = new FloodingUndoManager();

        /// <summary>Starts on empty flooding data, as when another project is loaded (before the modules hear of the new database).</summary>
        public void Reset() => _data = new FloodingData(UndoManager);

        /// <summary>Tells the subscribers that the flooding data is loaded (call after the database is open).</summary>
        public void RaiseFloodingDataReady()
        {
            FloodingDataReady?.Invoke(this, new EventArgs<IFloodingDataContainer>(_data));
            ((GridDefinition)GridDefinition).Raise(FloodingDataChangedAction.Loaded, null);
        }

        public void ResetMapGrid() => ModuleServices.Invoke(WorkItem, MapViewLayers, "ResetGridLayer", _data.GridContainer.GridTopoData, true);

        public void ResetMapMesh() => ModuleServices.Invoke(WorkItem, MapViewLayers, "ResetMeshLayer", _data.MdfContainer.MeshTopoData, true);

        public void ResetMapMeshBoundaries() => ModuleServices.Invoke(WorkItem, MapViewLayers, "ResetMeshBoundaryLayer", _data.M21FMContainer.Boundaries, true);
    }

    /// <summary>Groups changes: notifications pushed inside a transaction are sent when it ends (no undo is kept).</summary>
    public class FloodingUndoManager : IFloodingUndoManager
    {
        private readonly List<Action> _pending = new List<Action>();
        private int _depth;

        public void BeginDisableUndoRecord()
        {
        }

        public void EndDisableUndoRecord()
        {
        }

        public IDisposable CreateTransaction(string name)
        {
            _depth++;
            return new Transaction(this);
        }

        /// <summary>Runs the notification now, or at the end of the open transaction.</summary>
        internal void Notify(Action notification)
        {
            if (_depth > 0)
                _pending.Add(notification);
            else
                notification();
        }

        private sealed class Transaction : IDisposable
        {
            private FloodingUndoManager _owner;

            public Transaction(FloodingUndoManager owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                if (_owner == null || --_owner._depth > 0)
                    return;
                var pending = _owner._pending.ToList();
                _owner._pending.Clear();
                _owner = null;
                pending.ForEach(n => n());
            }
        }
    }

    /// <summary>All flooding data of the project.</summary>
    public class FloodingData : IFloodingDataContainer, IGridContainer, IMdfContainer, IM21Container, IM21FMContainer
    {
        private int _domain2DType = LANNOLOR.Welrilio.Infrastructure.Interface.Enum.Domain2DType.Rectangular;
        private readonly M21BoundaryList _boundaries;
        private readonly M21FMBoundaryList _fmBoundaries;
        private IGridTopoData _gridTopoData = new GridTopoData();
        private IMeshTopoData _meshTopoData = new MeshTopoData(new Coordinate[0][]);

        internal FloodingData(FloodingUndoManager undo)
        {
            GridDefinition = new GridDefinition(undo);
            MeshDefinition = new MeshDefinition(undo);
            _boundaries = new M21BoundaryList(undo);
            _fmBoundaries = new M21FMBoundaryList(undo);
        }

        public event EventHandler<FloodingDataChangedEventArgs> Domain2DTypeChanged;

        /// <summary>Domain type code: 1-3 grids, 4 unstructured mesh (see Domain2DType).</summary>
        public int Domain2DType
        {
            get => _domain2DType;
            set
            {
                _domain2DType = value;
                Domain2DTypeChanged?.Invoke(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Changed, "Domain2DType", this));
            }
        }

        public IGridContainer GridContainer => this;

        public IMdfContainer MdfContainer => this;

        public IM21Container M21Container => this;

        public IM21FMContainer M21FMContainer => this;

        public IGridDefinition GridDefinition { get; }

        /// <summary>The generated grid; empty (never null) when there is none.</summary>
        public IGridTopoData GridTopoData { get => _gridTopoData; set => _gridTopoData = value ?? new GridTopoData(); }

        public IMeshDefinition MeshDefinition { get; }

        /// <summary>The generated mesh; empty (never null) when there is none.</summary>
        public IMeshTopoData MeshTopoData { get => _meshTopoData; set => _meshTopoData = value ?? new MeshTopoData(new Coordinate[0][]); }

        IM21BoundaryList IM21Container.Boundaries => _boundaries;

        IM21FMBoundaryList IM21FMContainer.Boundaries => _fmBoundaries;
    }

    /// <summary>A rectangular grid rotated by ProjNYCRotation about its origin.</summary>
    public class GridDefinition : IGridDefinition
    {
        private readonly FloodingUndoManager _undo;
        private readonly Dictionary<string, double> _values = new Dictionary<string, double>
        {
            { "Easting", 0 }, { "Northing", 0 }, { "UpperRightEasting", 0 }, { "UpperRightNorthing", 0 },
            { "ProjNYCRotation", 0 }, { "CellXSpacing", 10 }, { "CellYSpacing", 10 },
        };

        internal GridDefinition(FloodingUndoManager undo)
        {
            _undo = undo;
        }

        public event EventHandler<FloodingDataChangedEventArgs> GridDefinitionChanged;

        public double Easting { get => _values["Easting"]; set => Set("Easting", value); }

        public double Northing { get => _values["Northing"]; set => Set("Northing", value); }

        public double UpperRightEasting { get => _values["UpperRightEasting"]; set => Set("UpperRightEasting", value); }

        public double UpperRightNorthing { get => _values["UpperRightNorthing"]; set => Set("UpperRightNorthing", value); }

        public double ProjNYCRotation { get => _values["ProjNYCRotation"]; set => Set("ProjNYCRotation", value); }

        public double CellXSpacing { get => _values["CellXSpacing"]; set => Set("CellXSpacing", value); }

        public double CellYSpacing { get => _values["CellYSpacing"]; set => Set("CellYSpacing", value); }

        public bool IsGridValid => Width > 0 && Height > 0 && CellXSpacing > 0 && CellYSpacing > 0;

        public Coordinate[] WorkArea => new[] { Corner(0, 0), Corner(0, Height), Corner(Width, Height), Corner(Width, 0) };

        /// <summary>Unit vectors of the grid's x and y axes (y turned clockwise from north by the rotation).</summary>
        private Coordinate AxisX => new Coordinate(Math.Cos(Angle), -Math.Sin(Angle));

        private Coordinate AxisY => new Coordinate(Math.Sin(Angle), Math.Cos(Angle));

        private double Angle => ProjNYCRotation * Math.PI / 180;

        private double Width => (UpperRightEasting - Easting) * AxisX.X + (UpperRightNorthing - Northing) * AxisX.Y;

        private double Height => (UpperRightEasting - Easting) * AxisY.X + (UpperRightNorthing - Northing) * AxisY.Y;

        /// <summary>The cell lines of the grid (a flexible mesh is made of the same cells).</summary>
        public IGridTopoData MakeGrid(bool flexibleMesh)
        {
            if (!IsGridValid)
                return null;
            int nx = Math.Max(1, (int)Math.Round(Width / CellXSpacing)), ny = Math.Max(1, (int)Math.Round(Height / CellYSpacing));
            var grid = new GridTopoData();
            for (var j = 0; j <= ny; j++)
                grid.HorizantalLines.Add(Line(Corner(0, Height * j / ny), Corner(Width, Height * j / ny)));
            for (var i = 0; i <= nx; i++)
                grid.VerticalLines.Add(Line(Corner(Width * i / nx, 0), Corner(Width * i / nx, Height)));
            return grid;
        }

        public void PushTransactionEndNotification(string name) => _undo.Notify(() => Raise(FloodingDataChangedAction.Changed, name));

        internal void Raise(FloodingDataChangedAction action, string name) =>
            GridDefinitionChanged?.Invoke(this, new FloodingDataChangedEventArgs(action, name, this));

        private static ILineString Line(Coordinate a, Coordinate b) =>
            (ILineString)GeometryWrap.Wrap(GeometryFactory.Default.CreateLineString(new[] { a, b }));

        private Coordinate Corner(double x, double y) =>
            new Coordinate(Easting + x * AxisX.X + y * AxisY.X, Northing + x * AxisX.Y + y * AxisY.Y);

        private void Set(string name, double value)
        {
            _values[name] = value;
            Raise(FloodingDataChangedAction.Changed, name);
        }
    }

    public class GridTopoData : IGridTopoData
    {
        public bool IsEmpty => HorizantalLines.Count == 0;

        public IList<ILineString> HorizantalLines { get; } = new List<ILineString>();

        public IList<ILineString> VerticalLines { get; } = new List<ILineString>();
    }

    /// <summary>Arcs enclosing the mesh domain and local area markers.</summary>
    public class MeshDefinition : IMeshDefinition
    {
        internal MeshDefinition(FloodingUndoManager undo)
        {
            Arcs = new ArcList(this);
            PolygonIdentifiers = new PolygonIdentifierList(this, undo);
        }

        public event EventHandler<FloodingDataChangedEventArgs> MeshDefinitionChanged;

        public IArcList Arcs { get; }

        public IPolygonIdentifierList PolygonIdentifiers { get; }

        public IList<Coordinate> ArcPoints => Arcs.Values.SelectMany(a => new[] { a.First }.Concat(a.Verticies).Concat(new[] { a.Last })).ToList();

        internal void Raise(object sender, FloodingDataChangedAction action, string name, object instance) =>
            Raise(sender, new FloodingDataChangedEventArgs(action, name, instance));

        internal void Raise(object sender, FloodingDataChangedEventArgs e) => MeshDefinitionChanged?.Invoke(sender, e);

        /// <summary>
        /// A pushed change of an item's property, as its list reports it: a Delete (of the old value) whose details
        /// say Replace and the property name.
        /// </summary>
        internal static FloodingDataChangedEventArgs ItemChanged(string name, object item) =>
            new FloodingDataChangedEventArgs(FloodingDataChangedAction.Delete, name, item) { AffectedInstanceInfo = { Details = { Action = FloodingDataChangedAction.Replace } } };
    }

    public class Arc : IArc
    {
        internal Arc(string id, Coordinate[] coordinates)
        {
            Id = id;
            Coordinates = coordinates;
        }

        public string Id { get; }

        public Coordinate First => Coordinates[0];

        public Coordinate Last => Coordinates[Coordinates.Length - 1];

        public IList<Coordinate> Verticies => Coordinates.Skip(1).Take(Coordinates.Length - 2).ToList();

        internal Coordinate[] Coordinates { get; set; }
    }

    public class ArcList : IArcList
    {
        private readonly Dictionary<string, Arc> _arcs = new Dictionary<string, Arc>();
        private readonly MeshDefinition _owner;

        internal ArcList(MeshDefinition owner)
        {
            _owner = owner;
        }

        public IEnumerable<IArc> Values => _arcs.Values.ToList();

        public IArc this[string id] => _arcs.TryGetValue(id, out var arc) ? arc : null;

        public IArc AddArc(string id, IGeometry geometry, int zone)
        {
            var arc = _arcs[id] = new Arc(id, geometry.NtsGeometry.Coordinates);
            _owner.Raise(this, FloodingDataChangedAction.Insert, null, arc);
            return arc;
        }

        public void RemoveArc(string id)
        {
            if (_arcs.TryGetValue(id, out var arc) && _arcs.Remove(id))
                _owner.Raise(this, FloodingDataChangedAction.Delete, null, arc);
        }

        public void UpdateArc(string id, IGeometry geometry)
        {
            if (!_arcs.TryGetValue(id, out var arc))
                return;
            arc.Coordinates = geometry.NtsGeometry.Coordinates;
            _owner.Raise(this, FloodingDataChangedAction.Update, null, arc);
        }
    }

    public class PolygonIdentifier : IPolygonIdentifier
    {
        private readonly PolygonIdentifierList _list;

        internal PolygonIdentifier(PolygonIdentifierList list, string id)
        {
            _list = list;
            Id = id;
        }

        public string Id { get; }

        public double X { get; set; }

        public double Y { get; set; }

        public void PushTransactionEndNotification(string name) => _list.Changed(this, name);
    }

    public class PolygonIdentifierList : IPolygonIdentifierList
    {
        private readonly Dictionary<string, PolygonIdentifier> _items = new Dictionary<string, PolygonIdentifier>();
        private readonly MeshDefinition _owner;
        private readonly FloodingUndoManager _undo;

        internal PolygonIdentifierList(MeshDefinition owner, FloodingUndoManager undo)
        {
            _owner = owner;
            _undo = undo;
        }

        public IEnumerable<IPolygonIdentifier> Values => _items.Values.ToList();

        public IPolygonIdentifier this[string id] => _items.TryGetValue(id, out var item) ? item : null;

        public bool ContainsKey(string id) => _items.ContainsKey(id);

        public IPolygonIdentifier AddIdentifier(string id, IPoint point)
        {
            var item = _items[id] = new PolygonIdentifier(this, id) { X = point.X, Y = point.Y };
            _owner.Raise(this, FloodingDataChangedAction.Insert, null, item);
            return item;
        }

        /// <summary>Removes the identifier, raised as a Reset of the identifiers (with the removed one), as the map takes a removal.</summary>
        public void RemoveIdentifier(string id)
        {
            if (_items.TryGetValue(id, out var item) && _items.Remove(id))
                _owner.Raise(this, FloodingDataChangedAction.Reset, null, item);
        }

        internal void Changed(PolygonIdentifier item, string name) =>
            _undo.Notify(() => _owner.Raise(this, MeshDefinition.ItemChanged(name, item)));
    }

    public class M21Boundary : IM21Boundary
    {
        internal M21Boundary(string id, Action<object, string> changed)
        {
            Id = id;
            Changed = changed;
        }

        public string Id { get; }

        public Boundary2DType BndType { get; set; }

        public double FromX { get; set; }

        public double FromY { get; set; }

        public double ToX { get; set; }

        public double ToY { get; set; }

        public double SourceX { get; set; }

        public double SourceY { get; set; }

        public IList<Coordinate> LocationList { get; } = new List<Coordinate>();

        internal Action<object, string> Changed { get; }

        public void PushTransactionEndNotification(string name) => Changed(this, name);
    }

    public class M21FMBoundary : IM21FMBoundary
    {
        internal M21FMBoundary(string id, Action<object, string> changed)
        {
            Id = id;
            Changed = changed;
        }

        public string Id { get; }

        public Boundary2DType BndType { get; set; }

        public IMeshNode[] Location { get; set; }

        public double SourceX { get; set; }

        public double SourceY { get; set; }

        internal Action<object, string> Changed { get; }

        public void PushTransactionEndNotification(string name) => Changed(this, name);
    }

    /// <summary>
    /// Boundaries by id, raising BoundaryDataChanged with the list as sender; a whole boundary added or removed is
    /// raised as InsertNewMemoryObj or DeleteMemoryObj.
    /// </summary>
    public class BoundaryList<T> : IEnumerable<KeyValuePair<string, T>>
        where T : class, IHasId
    {
        private readonly Dictionary<string, T> _items = new Dictionary<string, T>();
        private readonly FloodingUndoManager _undo;

        internal BoundaryList(FloodingUndoManager undo)
        {
            _undo = undo;
        }

        public event EventHandler<FloodingDataChangedEventArgs> BoundaryDataChanged;

        public T this[string id] => _items.TryGetValue(id, out var item) ? item : null;

        public void AddBoundary(T boundary)
        {
            _items[boundary.Id] = boundary;
            Raise(FloodingDataChangedAction.InsertNewMemoryObj, null, boundary);
        }

        public void RemoveBoundary(string id)
        {
            if (_items.TryGetValue(id, out var item) && _items.Remove(id))
                Raise(FloodingDataChangedAction.DeleteMemoryObj, null, item);
        }

        public IEnumerator<KeyValuePair<string, T>> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>A pushed change of a boundary, reported at the end of the transaction.</summary>
        internal void Changed(object boundary, string name) => _undo.Notify(() => BoundaryDataChanged?.Invoke(this, MeshDefinition.ItemChanged(name, boundary)));

        private void Raise(FloodingDataChangedAction action, string name, object instance) =>
            BoundaryDataChanged?.Invoke(this, new FloodingDataChangedEventArgs(action, name, instance));
    }

    public class M21BoundaryList : BoundaryList<IM21Boundary>, IM21BoundaryList
    {
        internal M21BoundaryList(FloodingUndoManager undo)
            : base(undo)
        {
        }

        public event EventHandler<M21BoundaryDefaultFromToEventArgs> BoundaryDefaultLocation;

        /// <summary>A new boundary (not yet added), placed where the map suggests.</summary>
        public IM21Boundary CreateItemObj(string id)
        {
            var location = new M21BoundaryDefaultFromToEventArgs();
            BoundaryDefaultLocation?.Invoke(this, location);
            return new M21Boundary(id, Changed) { FromX = location.FromX, FromY = location.FromY, ToX = location.ToX, ToY = location.ToY };
        }
    }

    public class M21FMBoundaryList : BoundaryList<IM21FMBoundary>, IM21FMBoundaryList
    {
        internal M21FMBoundaryList(FloodingUndoManager undo)
            : base(undo)
        {
        }

        public IM21FMBoundary CreateItemObj(string id) => new M21FMBoundary(id, Changed);
    }
}
