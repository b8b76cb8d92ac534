// Workspace helpers. The files that import this namespace use none of its members.
namespace ESRI.Solutions.AdvancedLRS.Core.Workspace
{
}
