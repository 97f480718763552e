/*
 * Names the parts of a HID unit: UnitKind picks the measured quantity, UnitSystem picks the
 * system, and each per-quantity enum names the unit within that system.
 */
namespace HidSharp.Reports.Units
{
    /// <summary>
    /// This is a universal unit kind.
    /// </summary>
    public enum UnitKind
    {
        /// <summary>
        /// Each value is the nibble position in a HID Unit value; nibble 0 holds the system, so the
        /// kinds start at 1.
        /// </summary>
        Length = 0x1,
        Mass = 0x2,
        Time = 0x3,
        Temperature = 0x4,
        Current = 0x5,
        LuminousIntensity = 0x6,
    }

    /// <summary>
    /// This is a universal unit system.
    /// </summary>
    public enum UnitSystem
    {
        None = 0x0,
        SILinear = 0x1,
        SIRotation = 0x2,
        EnglishLinear = 0x3,
        EnglishRotation = 0x4
    }

    /// <summary>
    /// This is a universal length unit.
    /// </summary>
    public enum LengthUnit
    {
        /// <summary>
        /// Each value equals the UnitSystem that gives it: SILinear (1) gives Centimeter (1), and
        /// EnglishRotation (4) gives Degrees (4).
        /// </summary>
        None = 0x0,
        Centimeter = 0x1,
        Radians = 0x2,
        Inch = 0x3,
        Degrees = 0x4
    }

    /// <summary>
    /// This is a universal mass unit.
    /// </summary>
    public enum MassUnit
    {
        None = 0x0,
        Gram = 0x1,
        Slug = 0x2,
    }

    /// <summary>
    /// This is a universal temperature unit.
    /// </summary>
    public enum TemperatureUnit
    {
        None = 0x0,
        Kelvin = 0x1,
        Fahrenheit = 0x2,
    }

    /// <summary>
    /// This is a universal time unit.
    /// </summary>
    public enum TimeUnit
    {
        /// <summary>
        /// Only Seconds exists, so no time unit depends on the system.
        /// </summary>
        None = 0x0,
        Seconds = 0x1
    }

    /// <summary>
    /// This is a universal current unit.
    /// </summary>
    public enum CurrentUnit
    {
        None = 0x0,
        Ampere = 0x1
    }

    /// <summary>
    /// This is a universal luminous intensity unit.
    /// </summary>
    public enum LuminousIntensityUnit
    {
        None = 0x0,
        Candela = 0x1
    }
}
