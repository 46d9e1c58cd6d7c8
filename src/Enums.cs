/*
 * Declares the value sets for foot switch models, pedal positions and states, log levels and the
 * application's setting or writing mode.
 */
namespace FTSWTool
{
    internal enum FootSwitchType
    {
        NULL,
        RS27_28,
        RS31,
        RS27H,
        RS28H,
        RS31H,
        RS27N,
        RS28N,
        RS31N,
    }

    internal enum PedalType
    {
        LEFT = 1,
        RIGHT = 2,
        /// <summary>
        /// CENTER and TOP follow the explicit values, so they take 3 and 4.
        /// </summary>
        CENTER,
        TOP,
    }

    internal enum PedalState
    {
        OFF = 0,
        ON,
    }

    internal enum DebugLevel
    {
        NotTrace = 0,
        Info,
        Error,
        Debug,
    }

    internal enum AppMode
    {
        Setting = 0,
        Writing,
    }
}
