using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System;
using System.Linq;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Provides creation and loading for the Network feature class.
    /// </summary>
    public static class NetworkFeatureClassController
    {
        /// <summary>
        /// Call to build the standard Network feature class
        /// </summary>
        /// <param name="parentLrs"></param>
        /// <param name="network"></param>
        /// <param name="toleranceProperties">The tolerance properties to use for the network feature class.  May be null</param>
        /// <param name="progressDialogObjects"></param>
        /// <returns></returns>
        public static bool CreateNetworkFC(Lrs parentLrs, Network network, TolerancePropertiesModel toleranceProperties, IProgressDialogObjects progressDialogObjects)
        {
            var progStepProgressor = progressDialogObjects?.StepProgressor;
            if (progStepProgressor != null)
            {
                progStepProgressor.Message = string.Format(Properties.Resources.CreatingNetwork, network.Name);
            }

            //This sets the feature class name in the network.  No required field on the network, but needed for class to work
            if (network.RouteFieldNamesCount == 1)
            {
                // With exactly one route field, its name becomes the route-id field name. With
                // several route fields and no name yet, a fixed name is used.
                var nfnList = network.GetRouteFieldNames();
                network.PersistedFeatureClassRouteIdFieldName = nfnList[0].Name;
            }
            else if (string.IsNullOrEmpty(network.PersistedFeatureClassRouteIdFieldName))
            {
                network.PersistedFeatureClassRouteIdFieldName = "CustomRouteField";
            }

            bool doesFeatureClassExistAlready = false;
            if (!string.IsNullOrEmpty(network.PersistedFeatureClassName))
            {
                //Now lets see if fc exists, if it does we dont need to create one.
                var featureWorkspace2 = parentLrs.FeatureWorkspace as ESRI.ArcGIS.Geodatabase.IWorkspace2;
                if (featureWorkspace2 != null)
                {
                    // A table with the same name also counts as existing. The existing dataset is
                    // then reused, not created and populated.
                    if (featureWorkspace2.NameExists[ESRI.ArcGIS.Geodatabase.esriDatasetType.esriDTFeatureClass, network.PersistedFeatureClassName] ||
                        featureWorkspace2.NameExists[ESRI.ArcGIS.Geodatabase.esriDatasetType.esriDTTable, network.PersistedFeatureClassName])
                    {
                        doesFeatureClassExistAlready = true;
                    }
                }
            }

            //Create the network feature class if it does not exist
            ESRI.ArcGIS.Geodatabase.IFeatureClass networkFC;
            if (!doesFeatureClassExistAlready)
            {
                //Create
                networkFC = CreatePersistedNetwork(parentLrs, network, toleranceProperties);
                if (networkFC == null)
                {
                    throw new LrsException(string.Format(Properties.Resources.FeatureClassNameEmpty, Properties.Resources.Network));
                }
                // Cancellation is checked after creation and again after population. A cancel
                // leaves the created class in place.
                if (progressDialogObjects?.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                {
                    throw new OperationCanceledException();
                }

                //Populate
                var networkPersistenceManager = new NetworkPersistenceManager(parentLrs, network);
                networkPersistenceManager.PopulatePersistedNetwork(progressDialogObjects);

                if (progressDialogObjects?.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                {
                    throw new OperationCanceledException();
                }
            }
            else  //it already exists
            {
                // For an existing class nothing is created or populated. Only the indexes, alias
                // and versioning below are applied.
                networkFC = Utils.DynamicFeatureClass.GetNetworkFeatureClass(parentLrs, network);
            }

            //Add the route id field to the table
            networkFC.AddIndex("ix_" + network.PersistedFeatureClassRouteIdFieldName, network.PersistedFeatureClassRouteIdFieldName);
            //Add the from date field to the table
            networkFC.AddIndex("ix_" + network.FromDateFieldName, network.FromDateFieldName);
            //Add the to date field to the table
            networkFC.AddIndex("ix_" + network.ToDateFieldName, network.ToDateFieldName);
            //Add the Route Name to the table
            if (!string.IsNullOrEmpty(network.RouteNameFieldName))
            {
                networkFC.AddIndex("ix_" + network.RouteNameFieldName, network.RouteNameFieldName);
            }
            //Add the line id field if its not null
            if (!string.IsNullOrEmpty(network.LineIdFieldName))
            {
                networkFC.AddIndex("ix_" + network.LineIdFieldName, network.LineIdFieldName);
            }
            //Add the line name field if its not null
            if (!string.IsNullOrEmpty(network.LineNameFieldName))
            {
                networkFC.AddIndex("ix_" + network.LineNameFieldName, network.LineNameFieldName);
            }

            var netDataset = (ESRI.ArcGIS.Geodatabase.IDataset)networkFC;
            // The stored name is the local table name, without any owner prefix added at creation.
            network.PersistedFeatureClassName = netDataset.Name.GetLocalTableName();

            //Now that we have a feature class and the data is populated lets set our lock to SHARED
            if (((ESRI.ArcGIS.Geodatabase.IDataset)networkFC).ChangeSchemaLock(ESRI.ArcGIS.Geodatabase.esriSchemaLock.esriExclusiveSchemaLock))
            {
                // alter alias name only works on Exclusive schema lock
                ((ESRI.ArcGIS.Geodatabase.IClassSchemaEdit)networkFC).AlterAliasName(network.Name);
                ((ESRI.ArcGIS.Geodatabase.IDataset)networkFC).ChangeSchemaLock(ESRI.ArcGIS.Geodatabase.esriSchemaLock.esriSharedSchemaLock);
            }

            // Versioning is registered on every call, whether the class was created or already
            // existed.
            netDataset.RegisterDatasetAsVersioned();

            return true;
        }

        /// <summary>
        /// This will create the persisted Network FC and return it.
        /// </summary>
        /// <param name="parentLrs"></param>
        /// <param name="network"></param>
        /// <param name="configKeyword"></param>
        /// <returns></returns>
        private static ESRI.ArcGIS.Geodatabase.IFeatureClass CreatePersistedNetwork(Lrs parentLrs, Network network, TolerancePropertiesModel toleranceProperties, string configKeyword = "")
        {
            if (parentLrs == null)
            {
                throw new ArgumentNullException("parentLrs");
            }
            if (network == null)
            {
                throw new ArgumentNullException("network");
            }

            // With no persisted name or no IWorkspace2 workspace, null is returned instead of a
            // feature class.
            if (string.IsNullOrEmpty(network.PersistedFeatureClassName) == true)
            {
                return null;
            }
            var featureWorkspace2 = parentLrs.FeatureWorkspace as ESRI.ArcGIS.Geodatabase.IWorkspace2;
            if (featureWorkspace2 == null)
            {
                return null;
            }
            // Unlike the check in CreateNetworkFC, only a feature class with this name counts as
            // existing here.
            if (featureWorkspace2.NameExists[ESRI.ArcGIS.Geodatabase.esriDatasetType.esriDTFeatureClass, network.PersistedFeatureClassName])
            {
                throw new Exception(Properties.Resources.FeatureClassAlreadyExists);
            }

            //Create the Fields
            var fields = CreateNetworkFields(parentLrs, network, toleranceProperties);

            //Get the object class description and the required fields from it.
            //This can then be used to determine the shape field name and the insance CLSID.
            ESRI.ArcGIS.Geodatabase.IObjectClassDescription objectClassDescription = new ESRI.ArcGIS.Geodatabase.FeatureClassDescriptionClass();

            //Create the feature class using the values that were used to assign to the other fields
            var modPriorityFcShapeFieldName = fields.FindGeometryField()?.Name ?? "";
            var networkFc = parentLrs.FeatureWorkspace.CreateFeatureClass(
                parentLrs.UserSchemaPrefix + network.PersistedFeatureClassName,
                fields,
                objectClassDescription.InstanceCLSID,
                null,
                ESRI.ArcGIS.Geodatabase.esriFeatureType.esriFTSimple,
                modPriorityFcShapeFieldName,
                configKeyword);

            // Before we close, we need to re-grab our field names in case they were changed to avoid reserved words when we created the FC
            // Save these if they are different.
            for (int i = 0; i < networkFc.Fields.FieldCount; i++)
            {
                var field = networkFc.Fields.Field[i];
                // Field names can be changed by the field checker before creation. Each configured
                // name is therefore matched against both the created name and its alias, ignoring
                // case, and replaced with the name actually stored. Only the first matching branch
                // of this chain updates a property for a given field.
                if (field.Name.Equals(network.FromDateFieldName, StringComparison.OrdinalIgnoreCase) ||
                    field.AliasName.Equals(network.FromDateFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    network.FromDateFieldName = field.Name;
                }
                else if (field.Name.Equals(network.ToDateFieldName, StringComparison.OrdinalIgnoreCase) ||
                    field.AliasName.Equals(network.ToDateFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    network.ToDateFieldName = field.Name;
                }
                else if (field.Name.Equals(network.PersistedFeatureClassRouteIdFieldName, StringComparison.OrdinalIgnoreCase) ||
                    field.AliasName.Equals(network.PersistedFeatureClassRouteIdFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    network.PersistedFeatureClassRouteIdFieldName = field.Name;
                }
                else if (field.Name.Equals(network.RouteNameFieldName, StringComparison.OrdinalIgnoreCase) ||
                    field.AliasName.Equals(network.RouteNameFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    network.RouteNameFieldName = field.Name;
                }
                else if (field.Name.Equals(network.LineIdFieldName, StringComparison.OrdinalIgnoreCase) ||
                    field.AliasName.Equals(network.LineIdFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    network.LineIdFieldName = field.Name;
                }
                else if (field.Name.Equals(network.LineNameFieldName, StringComparison.OrdinalIgnoreCase) ||
                    field.AliasName.Equals(network.LineNameFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    network.LineNameFieldName = field.Name;
                }
                else if (field.Name.Equals(network.LineOrderFieldName, StringComparison.OrdinalIgnoreCase) ||
                    field.AliasName.Equals(network.LineOrderFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    network.LineOrderFieldName = field.Name;
                }
                // Route field names are checked for every field, even when the chain above already
                // matched. A route field that shares a name with the from-date or route-id field
                // is still updated. The break stops at the first route field name that matches.
                foreach (var rfn in network.RouteFieldNames)
                {
                    if (field.Name.Equals(rfn.Name, StringComparison.OrdinalIgnoreCase) ||
                        field.AliasName.Equals(rfn.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        rfn.Name = field.Name;
                        break;
                    }
                }
            }

            return networkFc;
        }

        /// <summary>
        /// This will create the Network fields and return them.
        /// </summary>
        /// <param name="parentLrs"></param>
        /// <param name="network"></param>
        public static ESRI.ArcGIS.Geodatabase.IFields CreateNetworkFields(Lrs parentLrs, Network network, TolerancePropertiesModel toleranceProperties)
        {
            if (parentLrs == null)
            {
                throw new ArgumentNullException("parentLrs");
            }
            if (network == null)
            {
                throw new ArgumentNullException("network");
            }

            //Instantiate the required fields, which adds the OID and shape fields.
            ESRI.ArcGIS.Geodatabase.IObjectClassDescription objectClassDescription = new ESRI.ArcGIS.Geodatabase.FeatureClassDescriptionClass();
            ESRI.ArcGIS.Geodatabase.IFieldsEdit fieldsEdit = (ESRI.ArcGIS.Geodatabase.IFieldsEdit)objectClassDescription.RequiredFields;

            //Add field information for the required FromDate and ToDate
            fieldsEdit.AddField(GenericUtils.CreateField(network.FromDateFieldName, ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDate, 0, null, true));
            fieldsEdit.AddField(GenericUtils.CreateField(network.ToDateFieldName, ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDate, 0, null, true));

            //Always set the shape field's geometry
            var shapeField = fieldsEdit.FindGeometryField();
            if (shapeField != null)
            {
                var sourceShapeField = parentLrs.CenterlineFeatureClass;
                // The centerline geometry definition is cloned so that setting M, Z, grid and
                // tolerances here does not change the centerline class's own definition.
                var shapeFieldGeomDef = (ESRI.ArcGIS.Geodatabase.IGeometryDefEdit)sourceShapeField.Fields.GetField(sourceShapeField.ShapeFieldName).GeometryDef.Clone();

                //always enable all dims (XYM or XYZM)
                shapeFieldGeomDef.HasM = true;
                // Explicit tolerance properties decide Z. Without them, Z follows the centerline
                // class.
                shapeFieldGeomDef.HasZ = toleranceProperties != null
                    ? toleranceProperties.IsZEnabled
                    : sourceShapeField.HasZs();

                // The M domain has to be set before the M tolerance and resolution further down.
                shapeFieldGeomDef.SpatialReference.SetMDomain(-100000, 900719825474.099);

                //simple grid
                shapeFieldGeomDef.GridCount = 1;
                // Gridding uses a single grid level with size 0.
                shapeFieldGeomDef.set_GridSize(0, 0);

                var sptTol = shapeFieldGeomDef.SpatialReference as ESRI.ArcGIS.Geometry.ISpatialReferenceTolerance;
                var sptRes = shapeFieldGeomDef.SpatialReference as ESRI.ArcGIS.Geometry.ISpatialReferenceResolution;

                if (sptTol != null && sptRes != null)
                {
                    double mTol;
                    double mRes;

                    if (toleranceProperties != null)
                    {
                        //Set XY and M tol/res so that they match the default defined by the the SET
                        mTol = toleranceProperties.MTolerance;
                        mRes = toleranceProperties.MResolution;
                        // The XY and Z resolutions are passed as non-standard units (false), so
                        // the values are used as given.
                        sptTol.XYTolerance = toleranceProperties.XYTolerance;
                        sptRes.set_XYResolution(false, toleranceProperties.XYResolution);

                        //Do not set z unless requested 
                        if (toleranceProperties.IsZEnabled)
                        {
                            sptTol.ZTolerance = toleranceProperties.ZTolerance;
                            sptRes.set_ZResolution(false, toleranceProperties.ZResolution);
                        }
                    }
                    else
                    {
                        var sr = shapeFieldGeomDef.SpatialReference;

                        // The network's UnitsOfMeasure value is cast straight to esriUnits, so the
                        // two must share numbering.
                        var linearUnit = (esriUnits)network.UnitsOfMeasure;
                        // An unprojected spatial reference leaves the tolerance in decimal
                        // degrees, and ConvertUnits converts from that unit.
                        var sourceLinearUnit = esriUnits.esriDecimalDegrees;
                        var xyTol = 0.0;
                        if (sr is ESRI.ArcGIS.Geometry.ISpatialReferenceTolerance)
                            xyTol = ((ESRI.ArcGIS.Geometry.ISpatialReferenceTolerance)sr).XYTolerance;
                        if (sr is ESRI.ArcGIS.Geometry.IProjectedCoordinateSystem)
                        {
                            var metersPerUnit = ((ESRI.ArcGIS.Geometry.IProjectedCoordinateSystem)sr).CoordinateUnit.MetersPerUnit;
                            sourceLinearUnit = esriUnits.esriMeters;
                            // The tolerance is turned into meters so it can be converted into the
                            // network's units. For example, an XY tolerance of 0.01 in a
                            // coordinate system with 0.3048 meters per unit becomes 0.003048
                            // meters before the conversion.
                            xyTol = xyTol * metersPerUnit;
                        }

                        mTol = xyTol.ConvertUnits(sourceLinearUnit, linearUnit);
                        // M resolution is kept at one tenth of the M tolerance. For example, an M
                        // tolerance of 0.003 gives a resolution of 0.0003.
                        mRes = mTol/10.0;
                    }

                    sptTol.MTolerance = mTol;
                    sptRes.MResolution = mRes;
                }

                ((ESRI.ArcGIS.Geodatabase.IFieldEdit)shapeField).GeometryDef = shapeFieldGeomDef;
            }

            //Add field information for the route fields.
            int routeIdLength;
            int routeNameLength;
            GetRouteFieldLengths(parentLrs, network, out routeIdLength, out routeNameLength);
            var routeIdFcFieldName = network.PersistedFeatureClassRouteIdFieldName;
            if (string.IsNullOrEmpty(routeIdFcFieldName))
                routeIdFcFieldName = "RouteId";
            // The route-id field is always added and falls back to "RouteId" when no name is set.
            fieldsEdit.AddField(GenericUtils.CreateField(routeIdFcFieldName, ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString, routeIdLength, null, true));
            if (!string.IsNullOrEmpty(network.RouteNameFieldName))
            {
                // The route name field is added only when named, and uses the length taken from
                // the source.
                fieldsEdit.AddField(GenericUtils.CreateField(network.RouteNameFieldName, ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString, routeNameLength, null, true));
            }

            //Add field information for the line ID field.
            if (!string.IsNullOrEmpty(network.LineIdFieldName))
            {
                // The line id field has a fixed length of 38.
                fieldsEdit.AddField(GenericUtils.CreateField(network.LineIdFieldName, ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString, 38, null, true));
            }

            //Add field information for the line name field.
            if (!string.IsNullOrEmpty(network.LineNameFieldName))
            {
                fieldsEdit.AddField(GenericUtils.CreateField(network.LineNameFieldName, ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString, 255, null, true));
            }

            //Add field information for the line order field.
            if (!string.IsNullOrEmpty(network.LineOrderFieldName))
            {
                fieldsEdit.AddField(GenericUtils.CreateField(network.LineOrderFieldName, ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeInteger, 0, null, true));
            }

            //Now check the fields to ensure they will work with the gdb (example not using reserved words and such).
            var fieldChecker = new ESRI.ArcGIS.Geodatabase.FieldCheckerClass();
            fieldChecker.ValidateWorkspace = parentLrs.FeatureWorkspace as ESRI.ArcGIS.Geodatabase.IWorkspace;
            ESRI.ArcGIS.Geodatabase.IEnumFieldError enumFieldError;
            ESRI.ArcGIS.Geodatabase.IFields validatedFields;
            // Only the validated field set is returned. The errors in enumFieldError are not
            // inspected, so fields renamed here are found again after creation by name or alias.
            fieldChecker.Validate(fieldsEdit, out enumFieldError, out validatedFields);

            return validatedFields;
        }

        private static void GetRouteFieldLengths(Lrs parentLrs, Network network,
            out int routeIdLength, out int routeNameLength)
        {
            routeIdLength = 255;
            routeNameLength = 255;

            // A derived network copies the line id and line name lengths of the network it is
            // derived from into the route id and route name fields. Any other network takes the
            // route id length from the centerline sequence table. The defaults of 255 stay in
            // place whenever a lookup fails.
            if (network.IsDerived && network.DerivedFromNetwork != -1)
            {
                try
                {
                    // When no source network matches, the calls below throw. The catch logs the
                    // error and the defaults are kept.
                    var sourceNetwork = parentLrs.Networks.Safe().FirstOrDefault(net => net.NetworkId == network.DerivedFromNetwork);
                    var sourceNetworkFc = Utils.DynamicFeatureClass.GetNetworkFeatureClass(parentLrs, sourceNetwork);
                    var sourceLineIdField = sourceNetworkFc.Fields.GetField(sourceNetwork.LineIdFieldName);
                    if (sourceLineIdField != null)
                        routeIdLength = sourceLineIdField.Length;
                    var sourceLineNameField = sourceNetworkFc.Fields.GetField(sourceNetwork.LineNameFieldName);
                    if (sourceLineNameField != null)
                        routeNameLength = sourceLineNameField.Length;
                }
                catch (Exception ex)
                {
                    // Failures here are only logged, so creation continues with the default
                    // lengths.
                    _logger.ErrorException("Unable to get the source network Line ID/Name field lengths.", ex);
                }
            }
            else
            {
                try
                {
                    var sourceRouteIdField = parentLrs.CenterlineSequenceTable.Fields.GetField(
                        parentLrs.FieldNames.CenterlineSequence.RouteId);
                    // A missing field makes this line throw, and the exception is logged while the
                    // default length is kept.
                    routeIdLength = sourceRouteIdField.Length;
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("Unable to get the CenterlineSequence Route ID field length.", ex);
                }
            }
        }

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
