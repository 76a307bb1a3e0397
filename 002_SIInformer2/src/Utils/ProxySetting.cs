/*
 * Holds the proxy choices that WEB reads when it builds a WebClient proxy. The constructor starts
 * with the proxy off, port 80, no authentication and empty strings.
 */
namespace SIInformer2.Utils
{
    public class ProxySetting
    {
        #region Auto-Properties (6) 

        public bool UseProxy { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        public bool UseAuthentification { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        #endregion Auto-Properties

        #region Constructors (1) 

        public ProxySetting()
        {
            UseProxy = false;
            Address = "";
            Port = 80;
            UseAuthentification = false;
            UserName = "";
            Password = "";
        }

        #endregion Constructors
    }
}
