/*
 * Extends the App model with a list of data connections, which the constructor starts as an empty
 * list.
 */
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class AppWithConnections : App
    {
        public AppWithConnections()
        {
            DataConnections = new List<DataConnection>();
        }

        public IList<DataConnection> DataConnections { get; set; }
    }
}
