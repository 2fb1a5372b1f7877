// Stand-in for the maker's network tracing library (LANNOLOR.Tracing): the edge record a shortest-path
// search returns (the search itself is done by the data module).
namespace LANNOLOR.Tracing
{
    /// <summary>One edge (a link, pump, weir, ...) on a shortest path through the network.</summary>
    public class EdgeInShortestPath
    {
        public EdgeInShortestPath()
        {
        }

        public EdgeInShortestPath(string tableName, string edgeMuid)
        {
            TableName = tableName;
            EdgeMUID = edgeMuid;
        }

        /// <summary>Table holding the edge, e.g. "msm_Link".</summary>
        public string TableName { get; set; }

        /// <summary>MUID of the edge in its table.</summary>
        public string EdgeMUID { get; set; }
    }
}
