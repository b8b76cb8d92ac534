/*
 * Records which source each stored from-measure or to-measure came from, and tags every value with
 * a localized description looked up under a resource key in Res through LocalizedDescription.
 * Values 1 to 12 come in pairs: an odd from-measure source is followed by its even to-measure
 * counterpart, and 0 means unknown. The later members are extra names that reuse those numbers
 * rather than adding new values.
 */
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using Res = ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources;


namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
  /// <summary>
  /// The underlying type defaults to int. Because aliases reuse numbers, a value saved as
  /// FromSetToZero is stored as 5 and cannot be told apart from FmMCalced when it is read back.
  /// </summary>
  public enum MeasureSource
  {
    //values are serialized, so do not change without calling DataExtensions.ConvertTableMeasureSource
    [LocalizedDescription("Unknown", typeof(Res))]
    Unk = 0,
    [LocalizedDescription("FmMFromRl", typeof(Res))]
    FmMFromRl = 1,
    [LocalizedDescription("ToMFromRl", typeof(Res))]
    ToMFromRl = 2,
    [LocalizedDescription("FmMFromRte", typeof(Res))]
    FmMFromRte = 3,
    [LocalizedDescription("ToMFromRte", typeof(Res))]
    ToMFromRte = 4,
    [LocalizedDescription("FmMCalced", typeof(Res))]
    FmMCalced = 5,
    [LocalizedDescription("ToMCalced", typeof(Res))]
    ToMCalced = 6,
    [LocalizedDescription("FmMCalcedFromSg", typeof(Res))]
    FmMCalcedFromSg = 7,
    [LocalizedDescription("ToMCalcedFromSg", typeof(Res))]
    ToMCalcedFromSg = 8,
    [LocalizedDescription("FmMUserInput", typeof(Res))]
    FmMUserInput = 9,
    [LocalizedDescription("ToMUserInput", typeof(Res))]
    ToMUserInput = 10,
    [LocalizedDescription("FmMFromSpatialSelection", typeof(Res))]
    FmMFromSpatialSelection = 11,
    [LocalizedDescription("ToMFromSpatialSelection", typeof(Res))]
    ToMFromSpatialSelection = 12,
    // Other names of the same sources; each carries its source's description, whichever name a value reads back as.
    [LocalizedDescription("Unknown", typeof(Res))]
    NoSource = Unk,
    /// <summary>
    /// Only some pairs have aliases; 3 and 4, and 11 and 12, keep a single name each.
    /// </summary>
    [LocalizedDescription("FmMFromRl", typeof(Res))]
    FromEditSketchCenterline = FmMFromRl,
    [LocalizedDescription("ToMFromRl", typeof(Res))]
    ToEditSketchCenterline = ToMFromRl,
    [LocalizedDescription("FmMCalced", typeof(Res))]
    FromSetToZero = FmMCalced,
    [LocalizedDescription("ToMCalced", typeof(Res))]
    ToSetToZero = ToMCalced,
    [LocalizedDescription("FmMCalcedFromSg", typeof(Res))]
    CalcFromBasedOnTo = FmMCalcedFromSg,
    [LocalizedDescription("ToMCalcedFromSg", typeof(Res))]
    CalcToBasedOnFrom = ToMCalcedFromSg,
    [LocalizedDescription("FmMUserInput", typeof(Res))]
    FromUserInput = FmMUserInput,
    [LocalizedDescription("ToMUserInput", typeof(Res))]
    ToUserInput = ToMUserInput
  }
}
