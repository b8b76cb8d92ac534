using System;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// Geodatabase based repository for Redline activity
    /// </summary>
    public class RedlineRepository : GdbBasedRepository<Redline>
    {
        /// <summary>
        /// default private constructor
        /// </summary>
        private RedlineRepository()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lrs"></param>
        /// <param name="alternateTable">Alternate Redline table in case there is clone</param>
        public RedlineRepository(Lrs lrs, ITable alternateTable = null)
        {
            if (lrs == null)
            {
                throw new ArgumentNullException("lrs");
            }
            GdbDataObject = new RedlineData(lrs, alternateTable);
        }
    }
}
