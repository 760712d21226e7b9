// DeviceStandIn: the controller's text commands (CMD####body\r → RSP####payload\r), answered from
// the state the stand-in was given at start. Not the controller: only the commands the code sends.
using CommsLibNetX;

namespace DeviceStandIn
{
    public partial class StandIn
    {
        /// <summary>
        /// Eight characters, as the code reads it (ConnectGrVM takes 8 after "RSP####").
        /// </summary>
        public string FirmwareVersion { get; set; } = "01.02.03";
        public string Model { get; set; } = "DXM700";
        public string SerialNumber { get; set; } = "123456";

        /// <summary>
        /// How often the controller was told to restart.
        /// </summary>
        public int RebootCount { get; private set; }

        private void InitController()
        {
            Commands[(int)DXMProtocol.Commands.GetFWVers] = body => FirmwareVersion;
            Commands[113] = body => Model;
            Commands[114] = body => SerialNumber;
            Commands[(int)DXMProtocol.Commands.Reboot] = body =>
            {
                // Answers first, then restarts: every open connection is dropped.
                RebootCount++;
                AfterReply = DropConnections;
                return "";
            };
        }
    }
}
