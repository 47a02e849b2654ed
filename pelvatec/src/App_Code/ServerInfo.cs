using System.Collections.Generic;

namespace pelvatec.App_Code
{
    /// <summary>
    /// One server of a country; the map filters countries by the purposes their servers serve.
    /// </summary>
    public sealed class ServerInfo
    {
        private List<Purpose> _purposes;
        public List<Purpose> Purposes
        {
            get { return _purposes; }
            set { _purposes = value; }
        }
    }
}
