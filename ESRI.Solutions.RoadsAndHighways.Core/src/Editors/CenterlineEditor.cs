/*
 * Edits centerline records through the repositories supplied by the shared tools object given to
 * the constructor. One path gives a centerline a freshly generated roadway id and saves it. The
 * other deletes the centerlines named in a split's two lists, but only where no other sequence
 * still refers to them. That deletion reads the selected redline's route id and the network id
 * from the shared object on every pass, so a redline must be selected before it runs.
 */
using System;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.Core.Editors
{
  public class CenterlineEditor
  {
    /// <summary>
    /// Supplies both repositories, and also the LRS, the selected redline and the network id that
    /// DeleteExtraSegments reads.
    /// </summary>
    private readonly IHighwaysToolsShared _ext;
    private readonly CenterlineRepository _repository;
    private readonly CenterlineSequenceRepository _seqRepository;
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public CenterlineEditor(IHighwaysToolsShared ext)
    {
      _ext = ext;
      _repository = _ext.GetCenterlineRepository();
      _seqRepository = _ext.GetCenterlineSequenceRepository();
    }

    /// <summary>
    /// Loads the centerline by object id, stamps it with a new RoadwayId, saves it and returns that
    /// same id.
    /// </summary>
    public Guid UpdateNewCenterline(int oid)
    {
      var cl = _repository.GetSingleByObjectId(oid);
   
      Guid clGuid = Guid.NewGuid();
      cl.RoadwayId = clGuid;

      _repository.Update(cl);
      return clGuid;
    }

    /// <summary>
    /// Both lists are handled the same way. A roadway id is deleted only when the sequence query
    /// built from it returns no rows. The empty Guid and ids with no matching centerline are
    /// skipped.
    /// </summary>
    public void DeleteExtraSegments(SplitInfo splitInfo)
    {
      foreach (Guid g in splitInfo.FromNotReplaceListThisRoute)
      {
        string queryStr = g.ToBracketedUpperCaseString();
        var filter = QueryFilterGenerator.CenterlineSeqUsedByOtherRoutes(_ext.Lrs, queryStr, _ext.RedlineSelected.RouteId, _ext.NetworkId);
        if (_seqRepository.GetMultipleAsList(filter).Count == 0)
        {
          if (g != Guid.Empty)
          {
            var c = _repository.GetSingleByRoadwayId(g);
            if (c != null)
              _repository.Delete(c);
          }
        }
      }

      foreach (Guid g in splitInfo.ToNotReplaceListThisRoute)
      {
        string queryStr = g.ToBracketedUpperCaseString();
        var filter = QueryFilterGenerator.CenterlineSeqUsedByOtherRoutes(_ext.Lrs, queryStr, _ext.RedlineSelected.RouteId, _ext.NetworkId);
        if (_seqRepository.GetMultipleAsList(filter).Count == 0)
        {
          if (g != Guid.Empty)
          {
            var c = _repository.GetSingleByRoadwayId(g);
            if (c != null)
              _repository.Delete(c);
          }
        }
      }

    }


  }

}
