// Stand-in for the host's infrastructure enums (LANNOLOR.Welrilio.Infrastructure.Interface.Enum).
namespace LANNOLOR.Welrilio.Infrastructure.Interface.Enum
{
    /// <summary>Operations on rows shown in views.</summary>
    public enum DbViewOperation
    {
        SelectionChanged,
        Add,

        /// <summary>Selection set from outside; views skip the link UI.</summary>
        SkipLinkUI,
    }

    /// <summary>Operations on in-memory (flooding) objects.</summary>
    public enum InMemObjOperation
    {
        Add,

        /// <summary>Same as Add.</summary>
        Addition = Add,
        AddOrUpdate,
        Remove,
        Replace,
        SelectThis,
        EditSelectFeatures,
    }

    /// <summary>
    /// 2D domain type codes (the values of IFloodingDataContainer.Domain2DType, an int): grids are 1-3,
    /// the unstructured (flexible) mesh is 4.
    /// </summary>
    public static class Domain2DType
    {
        /// <summary>Rectangular grid.</summary>
        public const int Rectangular = 1;

        /// <summary>A grid turned into a flexible mesh of its cells.</summary>
        public const int FlexibleMesh = 3;

        public const int UnstructuredMesh = 4;

        /// <summary>Same as UnstructuredMesh (flexible mesh model).</summary>
        public const int FM = UnstructuredMesh;
    }

    /// <summary>Why a view restores its data.</summary>
    public enum InvokeReason
    {
        DataBaseChanged,
        ActiveModelChanged,
    }

    /// <summary>Kinds of model database.</summary>
    public enum DBTypes
    {
        SpatiaLite,
        PostGIS,
    }
}
