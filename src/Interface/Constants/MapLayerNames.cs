namespace LANNOLOR.Welrilio.MapView.Interface.Constants
{
    /// <summary>
    /// The kinds of map layer that get their own feature style.
    /// </summary>
    public enum FeatureStyleType
    {
        None,
        Catchment,
        PollutionSource,
        Population
    }

    /// <summary>
    /// Tells the feature style kind of a map layer from its name.
    /// </summary>
    public static class MapLayerNames
    {
        public static FeatureStyleType GetFeatureTypeByMapLayerName(string nodeKeyName)
        {
            switch (nodeKeyName)
            {
                case "CatchmentsLayer":
                    return FeatureStyleType.Catchment;
                case "LoadPointsLayer":
                    return FeatureStyleType.PollutionSource;
                default:
                    return FeatureStyleType.None;
            }
        }
    }
}
