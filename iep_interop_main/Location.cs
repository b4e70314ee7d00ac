/*
 * Holds a latitude/longitude pair and a null_value flag that marks "no location". It moves these
 * three values into the native IepLocation struct through CNET.LocationToStruct, formats them as
 * invariant text, parses "lat,lon" text, and compares two instances. Callers must read null_value
 * before trusting the coordinates, because an empty location still carries 0,0.
 */
using System;
using System.Runtime.InteropServices;

namespace iep_interop_main
{
    public class Location
    {
        public double latitude;
        public double longitude;
        public bool null_value;

        /// <summary>
        /// Sets both coordinates to 0 and takes the flag from the caller.
        /// </summary>
        public Location([MarshalAs(UnmanagedType.U1)] bool null_value)
        {
            this.latitude = 0.0;
            this.longitude = 0.0;
            this.null_value = null_value;
        }

        public Location(double latitude, double longitude, [MarshalAs(UnmanagedType.U1)] bool null_value)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.null_value = null_value;
        }

        /// <summary>
        /// Builds a real location, so null_value is false.
        /// </summary>
        public Location(double latitude, double longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.null_value = false;
        }

        /// <summary>
        /// Builds an empty location, with null_value true and coordinates 0,0.
        /// </summary>
        public Location()
        {
            this.latitude = 0.0;
            this.longitude = 0.0;
            this.null_value = true;
        }

        /// <summary>
        /// s must point to writable IepLocation storage. The same pointer is returned, so the
        /// result can be passed straight to a native call.
        /// </summary>
        unsafe public IepLocation* ToIepLocation(IepLocation* s)
        {
            CNET.LocationToStruct(s, this.latitude, this.longitude, this.null_value);
            GC.KeepAlive(this);
            return s;
        }

        public override string ToString()
        {
            // An empty location formats as "", which TryParse rejects because it does not split
            // into two parts.
            if (this.null_value)
                return "";
            // Latitude gets 4 decimals and longitude 3, e.g. 1.5 and 2.25 give "01.5000, 002.250".
            // The decimal point is always '.', so the text reads back in any culture.
            string r = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:00.0000}, {1:000.000}", this.latitude, this.longitude);
            GC.KeepAlive(this);
            return r;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool TryParse(string s, Location result)
        {
            bool r = false;
            if (s != null)
            {
                // Splitting on ',' must give exactly two parts. For "12.5, 100.25" the parts are
                // "12.5" and " 100.25", and Double.TryParse reads them with the current culture.
                string[] strings = s.Split(new char[] {','});
                if (strings.Length == 2)
                {
                    double latitude = 0.0;
                    double longitude = 0.0;
                    bool latok = Double.TryParse(strings[0], out latitude);
                    bool lonok = Double.TryParse(strings[1], out longitude);
                    // Accepts latitude from -90 to 90 and longitude from -180 to 180, bounds
                    // included. When parsing fails or a value is out of range, result is left
                    // untouched.
                    if (latok && lonok && !(latitude < -90.0) && !(latitude > 90.0) && !(longitude < -180.0) &&
                        !(longitude > 180.0))
                    {
                        result.latitude = latitude;
                        result.longitude = longitude;
                        result.null_value = false;
                        r = true;
                    }
                }
            }

            return r;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsEqual(Location loc)
        {
            // Two empty locations count as equal whatever coordinates they hold. Otherwise both
            // must be non-empty with exactly equal doubles.
            if (this.null_value && loc.null_value)
                return true;
            if (!this.null_value && !loc.null_value && this.latitude == loc.latitude && this.longitude == loc.longitude)
                return true;
            return false;
        }
    }
}
