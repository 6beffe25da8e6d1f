using System;

namespace Velvotro.License
{
    //NOTE Features! need
    //first 1
    //second 10 = 1 << 1
    //third 100 = 1 << 2
    //etc
    [Flags]
    public enum LicenseFeature
    {
        None = 0,
        NoLink = 1,
        Vector = 1 << 1,
        Updates = 1 << 2
    }
}
