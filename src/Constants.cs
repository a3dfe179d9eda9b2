namespace Configurator
{
    public static class Constants
    {
        /// <summary>
        /// USB product and vendor id of the controller's USB serial converter (assumed FTDI FT232R)
        /// </summary>
        public const string PID = "6001";
        public const string VID = "0403";
    }
}
