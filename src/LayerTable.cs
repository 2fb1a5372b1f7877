namespace LANNOLOR.Welrilio.MapView
{
    /// <summary>
    /// Maps one map layer to the database table behind it; value type, so a copy edited elsewhere
    /// leaves this instance unchanged.
    /// </summary>
    public struct LayerTable
    {
        public string layerName;//name of the layer exactly as defined on the map
        public string tableName;// the name of a database table that the layer can be explained as
        public string idColumnName;//the name of the column containing the source id
        public string simpleTableName;//the name of the table customized for map view
        public string textColumnName; //in case of canvas layers: the value will be  displayed
    }
}
