// Stand-in for the managed API of the viewer's native scene library (see README, "Stand-ins").
namespace selratia
{
    public delegate void OnLogMessage(string message);
}
