// Logging. The files that import this namespace use none of its members; they log through NLog.
namespace ESRI.Solutions.AdvancedLRS.Core.Logging
{
}
