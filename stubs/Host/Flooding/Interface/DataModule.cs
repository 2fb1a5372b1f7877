// Stand-in for the flooding module's data contracts (LANNOLOR.Flooding.Interface.DataModule): the 2D overland
// model (grid and mesh definitions, generated grid/mesh, 2D boundaries) and its change events.
namespace LANNOLOR.Flooding.Interface.DataModule
{
    using System;
    using System.Collections.Generic;
    using GeoAPI.Geometries;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using NetTopologySuite.Geometries;

    /// <summary>Event args carrying one value (used for "topic://Shell/ActiveModelChanged").</summary>
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    /// <summary>Domain type codes as the mesh tools name them (see Infrastructure.Interface.Enum.Domain2DType).</summary>
    public static class Domain2DTypeEnum
    {
        public const int UnstructuredMesh = 4;
    }

    /// <summary>
    /// 2D boundary types. The type combo lists the first six in this order (its index is cast to the enum);
    /// the add and edit tools name the same kinds differently: those names are aliases.
    /// </summary>
    public enum Boundary2DType
    {
        SourceDischarge = 0,
        Discharge = SourceDischarge,
        F_FluxTimeseries = SourceDischarge,
        SourceSurfaceElevation = 1,
        WaterLevel = SourceSurfaceElevation,
        H_LevelTimeseries = SourceSurfaceElevation,
        SourceQHRelation = 2,
        QH_Radiation = SourceQHRelation,
        PointSource = 3,
        Source = PointSource,
        Point = PointSource,
        DistributedSource = 4,
        InflowPolygon = DistributedSource,
        Polygon = DistributedSource,
        Closed = 5,
        NormalDepth = 6,
        HycomFile = 7,
        Wave = 8,
        NautilusFile = 9,
        C_ConnectedFluxCrossSection = 10,
        F_FluxCrossSection = 11,
        H_LevelCrossSection = 12,
        C_ConnectedFluxTimeseries = 13,

        // 1D-2D couplings drawn as lines.
        Weir = 14,
        Pump = 15,
        Hydraulic_Connection = 16,
        Sideweir = 17,
        Sidepipe = 18,
        Trunk_Sewer = 19,
    }

    /// <summary>
    /// Kinds of change. The callers name a changed item Update (arcs, boundaries), Modify (local areas) or, in the
    /// details of a pushed change, Replace: those are aliases, as are Clean and Clear (a value cleared).
    /// </summary>
    public enum FloodingDataChangedAction
    {
        Loaded,
        Changed,
        Insert,
        Delete,
        Update,
        Replace = Update,
        Modify = Update,
        Clean,
        Clear = Clean,
        Reset,
        InsertNewMemoryObj,
        DeleteMemoryObj,
    }

    /// <summary>The inner change of an affected instance.</summary>
    public class FloodingChangeDetails
    {
        public FloodingDataChangedAction Action { get; set; }

        public string Name { get; set; }
    }

    /// <summary>The instance a change is about.</summary>
    public class AffectedInstanceInfo
    {
        public object Instance { get; set; }

        public FloodingChangeDetails Details { get; set; }
    }

    public class FloodingDataChangedEventArgs : EventArgs
    {
        public FloodingDataChangedEventArgs(FloodingDataChangedAction action, string name, object instance = null)
        {
            Action = action;
            Name = name;
            AffectedInstanceInfo = new AffectedInstanceInfo
            {
                Instance = instance,
                Details = new FloodingChangeDetails { Action = action, Name = name },
            };
        }

        public FloodingDataChangedAction Action { get; }

        /// <summary>Name of the changed property.</summary>
        public string Name { get; }

        public AffectedInstanceInfo AffectedInstanceInfo { get; }
    }

    /// <summary>Asks the map for a default location of a new grid boundary.</summary>
    public class M21BoundaryDefaultFromToEventArgs : EventArgs
    {
        public double FromX { get; set; }

        public double FromY { get; set; }

        public double ToX { get; set; }

        public double ToY { get; set; }
    }

    /// <summary>All flooding data of the project.</summary>
    public interface IFloodingDataContainer
    {
        /// <summary>Domain type code: 1-3 grids, 4 unstructured mesh.</summary>
        int Domain2DType { get; }

        event EventHandler<FloodingDataChangedEventArgs> Domain2DTypeChanged;

        IGridContainer GridContainer { get; }

        IMdfContainer MdfContainer { get; }

        IM21Container M21Container { get; }

        IM21FMContainer M21FMContainer { get; }
    }

    public interface IGridContainer
    {
        IGridDefinition GridDefinition { get; }

        IGridTopoData GridTopoData { get; set; }
    }

    public interface IMdfContainer
    {
        IMeshDefinition MeshDefinition { get; }

        IMeshTopoData MeshTopoData { get; set; }
    }

    public interface IM21Container
    {
        IM21BoundaryList Boundaries { get; }
    }

    public interface IM21FMContainer
    {
        IM21FMBoundaryList Boundaries { get; }
    }

    /// <summary>A (rotated) rectangular grid: origin, upper right corner, rotation and cell spacing.</summary>
    public interface IGridDefinition
    {
        double Easting { get; set; }

        double Northing { get; set; }

        double UpperRightEasting { get; set; }

        double UpperRightNorthing { get; set; }

        /// <summary>Angle of the grid's y axis from north, degrees clockwise.</summary>
        double ProjNYCRotation { get; set; }

        bool IsGridValid { get; }

        /// <summary>Corners: 0 origin (lower left), 1 upper left, 2 upper right, 3 lower right.</summary>
        Coordinate[] WorkArea { get; }

        /// <summary>The grid lines; null if the definition is invalid.</summary>
        IGridTopoData MakeGrid(bool flexibleMesh);

        void PushTransactionEndNotification(string name);

        event EventHandler<FloodingDataChangedEventArgs> GridDefinitionChanged;
    }

    public interface IGridTopoData
    {
        bool IsEmpty { get; }

        IList<ILineString> HorizantalLines { get; }

        IList<ILineString> VerticalLines { get; }
    }

    public interface IMeshNode
    {
        double X { get; }

        double Y { get; }
    }

    /// <summary>An edge of the mesh.</summary>
    public interface IMeshFace
    {
        IMeshNode Start { get; }

        IMeshNode End { get; }
    }

    public interface IMeshTopoData
    {
        bool IsEmpty { get; }

        Dictionary<int, IMeshNode> Nodes { get; }

        IList<IMeshFace> MeshElemFaces { get; }

        /// <summary>The boundary node rings of the mesh domain.</summary>
        List<List<IMeshNode>> MeshDomainPeripheryNodes { get; }

        /// <summary>Laplacian smoothing of the inner nodes.</summary>
        void Smooth(int iterations);

        IMeshNode GetMeshNodeByPos(double x, double y);
    }

    /// <summary>What the mesh is generated from: boundary arcs and local area markers.</summary>
    public interface IMeshDefinition
    {
        IArcList Arcs { get; }

        IPolygonIdentifierList PolygonIdentifiers { get; }

        /// <summary>All vertices of all arcs.</summary>
        IList<Coordinate> ArcPoints { get; }

        /// <summary>Raised with the arc list or the identifier list as sender.</summary>
        event EventHandler<FloodingDataChangedEventArgs> MeshDefinitionChanged;
    }

    public interface IArc : IHasId
    {
        Coordinate First { get; }

        Coordinate Last { get; }

        /// <summary>Inner vertices.</summary>
        IList<Coordinate> Verticies { get; }
    }

    public interface IArcList
    {
        IEnumerable<IArc> Values { get; }

        IArc this[string id] { get; }

        IArc AddArc(string id, IGeometry geometry, int zone);

        void RemoveArc(string id);

        void UpdateArc(string id, IGeometry geometry);
    }

    public interface IPolygonIdentifier : IHasId
    {
        double X { get; set; }

        double Y { get; set; }

        void PushTransactionEndNotification(string name);
    }

    public interface IPolygonIdentifierList
    {
        IEnumerable<IPolygonIdentifier> Values { get; }

        IPolygonIdentifier this[string id] { get; }

        bool ContainsKey(string id);

        IPolygonIdentifier AddIdentifier(string id, IPoint point);

        void RemoveIdentifier(string id);
    }

    /// <summary>A boundary of the grid model.</summary>
    public interface IM21Boundary : IHasId
    {
        Boundary2DType BndType { get; set; }

        double FromX { get; set; }

        double FromY { get; set; }

        double ToX { get; set; }

        double ToY { get; set; }

        double SourceX { get; set; }

        double SourceY { get; set; }

        /// <summary>Polygon vertices.</summary>
        IList<Coordinate> LocationList { get; }

        void PushTransactionEndNotification(string name);
    }

    /// <summary>A boundary of the mesh model, on mesh nodes.</summary>
    public interface IM21FMBoundary : IHasId
    {
        Boundary2DType BndType { get; set; }

        IMeshNode[] Location { get; set; }

        double SourceX { get; set; }

        double SourceY { get; set; }

        void PushTransactionEndNotification(string name);
    }

    public interface IM21BoundaryList : IEnumerable<KeyValuePair<string, IM21Boundary>>
    {
        IM21Boundary this[string id] { get; }

        IM21Boundary CreateItemObj(string id);

        void AddBoundary(IM21Boundary boundary);

        void RemoveBoundary(string id);

        event EventHandler<FloodingDataChangedEventArgs> BoundaryDataChanged;

        event EventHandler<M21BoundaryDefaultFromToEventArgs> BoundaryDefaultLocation;
    }

    public interface IM21FMBoundaryList : IEnumerable<KeyValuePair<string, IM21FMBoundary>>
    {
        IM21FMBoundary this[string id] { get; }

        IM21FMBoundary CreateItemObj(string id);

        void AddBoundary(IM21FMBoundary boundary);

        void RemoveBoundary(string id);

        event EventHandler<FloodingDataChangedEventArgs> BoundaryDataChanged;
    }
}
