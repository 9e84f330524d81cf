namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
    using System;
    using System.Text;

    /// <summary>
    /// Help class to protocol encapsulation of Power Board commands.
    /// </summary>
    internal class PortCommand
    {
        /// <summary>
        /// Response error code.
        /// </summary>
        private PortCommandError _error;
        /// <summary>
        /// Bit flags from the port layer, gathered while this command was sent and waited on.
        /// </summary>
        private ComPortError _detailedErrors;
        private readonly string _command = string.Empty;
        private string _response = string.Empty;
        private readonly string _id = string.Empty;

        /// <summary>
        /// Header length.
        /// </summary>
        const Int32 _headerLength = 3;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PortCommand()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PortCommand(string id, params int[] args)
        {
            // The id must be exactly three characters, because Success compares that header
            // against the response.
            if (String.IsNullOrEmpty(id) || id.Length != _headerLength)
            {
                throw new ArgumentException("id null or empty or of wrong length");
            }

            StringBuilder msg = new StringBuilder(id);
            if (args != null)
            {
                foreach (Int32 arg in args)
                {
                    msg.Append(",");
                    msg.Append(arg.ToString());
                }
            }
            _id = id;
            _command = msg.ToString();
        }

        public PortCommand(string id, Int32 lineNumber, String content)
        {
            if (String.IsNullOrEmpty(id) || id.Length != _headerLength)
            {
                throw new ArgumentException("id null or empty or of wrong length");
            }

            _id = id;
            // Produces "ID,line,content".
            _command = id + "," + lineNumber + "," + content;
        }

        public PortCommand(String id, String content)
        {
            if (String.IsNullOrEmpty(id) || id.Length != _headerLength)
            {
                throw new ArgumentException("id null or empty or of wrong length");
            }

            _id = id;
            _command = id + "," + content;
        }

        //
        // Properties
        //

        /// <summary>
        /// Gets command ID.
        /// </summary>
        public string ID
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets the raw command.
        /// </summary>
        public string Command
        {
            get { return _command; }
        }

        /// <summary>
        /// Gets or sets the raw response.
        /// </summary>
        public string Response
        {
            get { return _response; }
            set { _response = value; }
        }

        /// <summary>
        /// Gets or sets error code.
        /// </summary>
        public PortCommandError Errors
        {
            get { return _error; }
            set { _error = value; }
        }

        /// <summary>
        /// Gets or sets error code.
        /// </summary>
        public ComPortError DetailedErrors
        {
            get { return _detailedErrors; }
            set { _detailedErrors = value; }
        }

        /// <summary>
        /// Gets value indicating whether command was successful or not.
        /// </summary>
        /// <remarks >
        /// <p>The purpose is to limit the number of checks that the user of this class needs to do.</p>
        /// </remarks>
        public bool Success
        {
            get
            {
                try
                {
                    // Succeeds only with no errors, a response starting with the same 3-character
                    // id followed by a comma, and ending ",+". A short or empty response throws on
                    // the index and gives false.
                    return 
                        // Check error code
                        (Errors == 0 && DetailedErrors == 0) &&
                        // Check header, length
                        (String.Compare(_command, 0, _response, 0, HeaderLength) == 0) &&
                        (_response[HeaderLength].Equals(',')) &&
                        // Check for +
                        (_response.EndsWith(",+"));
                }
                catch
                {
                    return false;
                }
            }
        }

        public static Int32 HeaderLength
        {
            get { return _headerLength; }
        }
    }
}
