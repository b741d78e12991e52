/*
 * Declares an empty public class with no members or behavior.
 */
namespace MAUI.GoogleChartsView;
public class PlatformClass1
{
}
