/*
 * Command-line modes; None marks an unrecognised mode argument.
 */
namespace xrLauncherUpdater.Infrastructure
{
    enum WorkMode
    {
        None = 0,
        Default,
        Dev
    }
}
