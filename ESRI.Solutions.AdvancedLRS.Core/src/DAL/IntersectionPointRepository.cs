/*
 * Repository for the intersection points of one intersection class in one LRS network, passing all
 * row mapping to IntersectionPointData.
 */
using System;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    [ComVisible(false)]
    public class IntersectionPointRepository : GdbBasedRepository<IntersectionPoint>
    {
        /// <summary>
        /// Checks on lrs, the network id and the class id happen in IntersectionPointData's
        /// constructor.
        /// </summary>
        public IntersectionPointRepository(Lrs lrs, int networkId, Guid intersectionClassId)
        {
            GdbDataObject = new IntersectionPointData(lrs, networkId, intersectionClassId);
        }

        private IntersectionPointRepository()
        {}
    }
}
