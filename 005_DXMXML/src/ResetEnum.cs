/*
 * How often a reset happens: never, once a day or every hour.
 */
namespace DXMXML
{
    public enum ResetEnum { Never, Daily, Hourly };
}
