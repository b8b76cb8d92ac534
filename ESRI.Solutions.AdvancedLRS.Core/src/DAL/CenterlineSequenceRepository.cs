/*
 * Gives read access to centerline sequence records. The public constructor binds a
 * CenterlineSequenceData to the LRS's centerline sequence table. The two query methods validate
 * their key and then forward it, with the temporal, callback and timing arguments, to that data
 * object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Properties;


namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// This table will be populated with all of the centerlines for a route.
    /// </summary>
    [ComVisible(false)]
    public class CenterlineSequenceRepository : GdbBasedRepository<CenterlineSequence>
    {
        public CenterlineSequenceRepository(Lrs lrs, bool useAllAttributes = false)
        {
            if (lrs == null)
            {
                throw new ArgumentNullException("lrs");
            }

            // Create the data object to handle CRUD activities
            var gdbObject = new CenterlineSequenceData(lrs)
            {
                DataObjectTable = lrs.CenterlineSequenceTable,
                UseAllAttributes = useAllAttributes
            };

            this.GdbDataObject = gdbObject;
        }

        /// <summary>
        /// Leaves GdbDataObject unset, so the query methods throw LrsConfigurationException on an
        /// instance made through this constructor.
        /// </summary>
        private CenterlineSequenceRepository()
        {
        }

        // Retrieving multiple centerline sequences by roadwayId
        public List<CenterlineSequence> GetMultipleByRoadwayId(Guid roadwayId, bool applyTemporalViewDate = true,
            Action callback = null, int minimumProcessingTime = 100)
        {
            // An empty Guid counts as a missing id and is reported as ArgumentNullException.
            if (roadwayId == Guid.Empty)
            {
                throw new ArgumentNullException("roadwayId");
            }

            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }

            // The cast needs GdbDataObject to be the CenterlineSequenceData that the public
            // constructor sets.
            return ((CenterlineSequenceData)GdbDataObject).SelectAllByRoadwayId(roadwayId, applyTemporalViewDate, callback, minimumProcessingTime);
        }

        public List<CenterlineSequence> GetMultipleByRouteId(int networkId, string routeId, bool applyTemporalViewDate = true,
            Action callback = null, int minimumProcessingTime = 100)
        {
            // Null and empty route ids are both rejected; the network id is passed along
            // unchecked.
            if (string.IsNullOrEmpty(routeId))
            {
                throw new ArgumentNullException("routeId");
            }

            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }

            return ((CenterlineSequenceData)GdbDataObject).SelectAllByRouteId(networkId, routeId, applyTemporalViewDate, callback, minimumProcessingTime);
        }
    }
}
