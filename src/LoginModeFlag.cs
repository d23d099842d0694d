#pragma warning disable 1591

namespace Renritia.Config
{
    enum LoginModeFlag
    {
        // Any server of the list may be logged in to.
        any,
        onlyprimary
    }
}
