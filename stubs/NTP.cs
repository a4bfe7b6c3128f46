// Stand-in for the NTP client: the internet time service can't be reached from here, so the time comes from
// this machine's clock, which its OS keeps, with the offset applied. Nothing is contacted.
using System;

namespace WIFI
{
    public static class NTP
    {
        public static DateTime Time(string server, int utcOffsetMinutes) => DateTime.UtcNow.AddMinutes(utcOffsetMinutes);
    }
}
