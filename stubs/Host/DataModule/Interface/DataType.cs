// Stand-in for the host data module's data types (LANNOLOR.Welrilio.DataModule.Interface.DataType):
// the model kinds, table and field names, and the 2D model type codes.
namespace LANNOLOR.Welrilio.DataModule.Interface.DataType
{
    /// <summary>
    /// The model kinds. The callers name the collection-system (CS) model and the water-distribution (WD)
    /// model in several ways; those names are aliases of CSharp resp. WaterDistribution.
    /// </summary>
    public enum MUModelOption
    {
        None = 0,

        /// <summary>Collection system (sewer) model.</summary>
        CSharp = 1,
        MU = CSharp,
        MSM = CSharp,
        MOUSE = CSharp,
        HD = CSharp,
        HDTran = CSharp,
        MIKE11 = CSharp,
        Branch = CSharp,

        /// <summary>2D overland flooding, part of the collection system model.</summary>
        Flooding = CSharp,

        /// <summary>Water distribution model.</summary>
        WaterDistribution = 2,
        WD = WaterDistribution,

        PFSKA99 = 3,

        /// <summary>Any model (tools valid everywhere).</summary>
        All = 99,
    }

    /// <summary>Table and field names of the collection system model.</summary>
    public static class MSM
    {
        public const string NODE = "msm_Node";
        public const string LINK = "msm_Link";
        public const string CATCHMENT = "msm_Catchment";
        public const string CATCHCON = "msm_CatchCon";
        public const string LOADPOINT = "msm_LoadPoint";

        public static class LINK_Fields
        {
            public const string _FromNodeID = "_FromNodeID";
            public const string _ToNodeID = "_ToNodeID";
            public const string UpLevel = "UpLevel";
            public const string DwLevel = "DwLevel";
            public const string Length = "Length";
        }

        public static class CATCHMENT_Fields
        {
            public const string Area = "Area";
            public const string Persons = "Persons";
            public const string ModelAImpArea = "ModelAImpArea";
            public const string ModelBAIFlat = "ModelBAIFlat";
            public const string ModelBAISteep = "ModelBAISteep";
            public const string ModelBAPLarge = "ModelBAPLarge";
            public const string ModelBAPMedium = "ModelBAPMedium";
            public const string ModelBAPSmall = "ModelBAPSmall";
            public const string ModelC1EffectiveArea = "ModelC1EffectiveArea";
            public const string ModelC2ImperviousArea = "ModelC2ImperviousArea";
            public const string RdiiArea = "RdiiArea";
        }

        public static class CATCHCON_Fields
        {
            public const string CatchID = "CatchID";
            public const string LinkID = "LinkID";
            public const string TypeNo = "TypeNo";
        }

        public static class LOADPOINT_Fields
        {
            public const string LinkId = "LinkId";
            public const string LoadConnectionTypeNo = "LoadConnectionTypeNo";
        }
    }

    /// <summary>2D model type codes (the values of IFloodingDataContainer.Domain2DType).</summary>
    public static class MU2DModelType
    {
        /// <summary>Irregular (unstructured mesh) domain; same code as Domain2DType.UnstructuredMesh.</summary>
        public const int Irregular = 4;
    }
}
