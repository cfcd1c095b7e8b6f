/*
 * Holds one player's discovery data: Location and Name come from construction, the device fields
 * come from QueryDevice.QueryZonePlayerXml, and IsMaster comes from FindMasters.
 */
namespace Sonos
{
	public class Zone
	{
        public Zone(string location, string name)
		{
			this.Location = location;
			this.Name = name;
		}
		public string Location;

		public string Name;
		public string UUID = string.Empty;
		public string SerialNumber = string.Empty;
		public string MACAddress = string.Empty;
        public string ModelNumber = string.Empty; // i.e. S3 = PLAY:1, S5 = PLAY:5
		public string ModelName = string.Empty; // Common Name
		public string HardwareVersion = string.Empty;
		public string SoftwareVersion = string.Empty;   // Running firmware version
		public string SoftwareGeneration = string.Empty;   // 1 = S1, 2 == S2        

		/// <summary>
		/// Stays null until FindMasters checks the zone, and GetMasterZones counts only true.
		/// </summary>
		public bool? IsMaster;
		public ZoneGroup ZoneGroup;
	}
}
