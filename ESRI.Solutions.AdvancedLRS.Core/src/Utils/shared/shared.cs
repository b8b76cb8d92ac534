// Shared utilities. The files that import this namespace use none of its members.
namespace ESRI.Solutions.AdvancedLRS.Core.Utils.shared
{
}
