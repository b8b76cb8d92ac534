/*
 * Retires records by setting their ToDate and saving them at once through the given repository.
 * The passed object itself is changed, and a null retireDate clears the ToDate.
 */
using System;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS
{
  public static class RepRetireExtMethods
  {
    public static void UpdateToDateOnCalPoint(this CalibrationPointRepository calibrationPointRepository, CalibrationPoint calibrationPoint, DateTime? retireDate)
    {
      calibrationPoint.ToDate = retireDate;
      calibrationPointRepository.Update(calibrationPoint);
    }

    public static void UpdateToDateOnClSeq(this CenterlineSequenceRepository repository,
      CenterlineSequence alrsObject, DateTime? retireDate)
    {
      alrsObject.ToDate = retireDate;
      repository.Update(alrsObject);
    }
  }
}
