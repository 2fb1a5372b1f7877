// Stand-in for the flooding module's service interface (LANNOLOR.Welrilio.Flooding.Interface.Services).
namespace LANNOLOR.Welrilio.Flooding.Interface.Services
{
    using System;
    using LANNOLOR.Flooding.Interface.DataModule;
    using LANNOLOR.Welrilio.Infrastructure.Interface;

    /// <summary>The 2D overland flooding data of the project and its editing services.</summary>
    public interface IFloodingService
    {
        IFloodingDataContainer FloodingDataContainer { get; }

        /// <summary>Raised when the flooding data has been loaded.</summary>
        event EventHandler<EventArgs<IFloodingDataContainer>> FloodingDataReady;

        IGridDefinition GridDefinition { get; }

        IMeshDefinition MeshDefinition { get; }

        IM21Container M21Container { get; }

        IM21FMContainer M21FMContainer { get; }

        IMdfContainer MdfContainer { get; }

        IFloodingUndoManager FloodingUndoManager { get; }

        IFloodingManager FloodingManager { get; }

        /// <summary>Redraws the generated grid on the map.</summary>
        void ResetMapGrid();

        /// <summary>Redraws the generated mesh on the map.</summary>
        void ResetMapMesh();

        /// <summary>Redraws the mesh boundaries on the map.</summary>
        void ResetMapMeshBoundaries();
    }

    /// <summary>Groups flooding data changes.</summary>
    public interface IFloodingUndoManager
    {
        void BeginDisableUndoRecord();

        void EndDisableUndoRecord();

        /// <summary>Changes until Dispose form one step; pushed end notifications are sent at Dispose.</summary>
        IDisposable CreateTransaction(string name);
    }

    public interface IFloodingManager
    {
        IMeshGenerator MeshGenerator { get; }
    }

    public interface IMeshGenerator
    {
        /// <summary>Triangulates the domain enclosed by the arcs; null if the arcs enclose nothing.</summary>
        IMeshTopoData GenerateMesh(IMeshDefinition meshDefinition);
    }
}
