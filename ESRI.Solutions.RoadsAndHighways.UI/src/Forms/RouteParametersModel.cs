/*
 * Holds the route parameters a form edits and raises PropertyChanged, named by the matching
 * constant, from its setters. Measures start as NaN and are rounded to PrecisionDigits when set.
 * Changing PrecisionDigits reassigns both measures so they are rounded again. LowerMeasure and
 * HigherMeasure order the two measures whichever way they were entered, and the polyline setter
 * keeps its own clone.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
	public sealed class RouteParametersModel : INotifyPropertyChanged
	{
		/// <summary>
		/// These constants are the names sent with PropertyChanged; each matches the name of the
		/// property it reports.
		/// </summary>
		public const string PropertyEffectiveDate = "EffectiveDate";
		public const string PropertyRouteId = "RouteId";
		public const string PropertyFromMeasure = "FromMeasure";
		public const string PropertyToMeasure = "ToMeasure";
		public const string PropertyIsRecalibrateRouteDownstream = "IsRecalibrateRouteDownstream";
		public const string PropertyIsUseWholeRoute = "IsUseWholeRoute";
		public const string PropertySourcePolyline = "SourcePolyline";
		public const string PropertyPrecisionDigits = "PrecisionDigits";

		private DateTime? _effectiveDate;

		private string _routeId;
		/// <summary>
		/// Measures stay NaN until assigned.
		/// </summary>
		private double _fromMeasure = double.NaN;
		private double _toMeasure = double.NaN;
		private bool _isRecalibrateRouteDownstream = true;
		private bool _isUseWholeRoute;
		private IPolyline _sourcePolyline;
		/// <summary>
		/// Math.Round accepts 0 to 15 digits, so PrecisionDigits must stay in that range or
		/// rounding a measure throws.
		/// </summary>
		private int _precisionDigits = 15;

		public DateTime? EffectiveDate
		{
			get { return _effectiveDate; }
			set
			{
				if (_effectiveDate != value)
				{
					_effectiveDate = value;
					NotifyPropertyChanged(PropertyEffectiveDate);
				}
			}
		}

		public string RouteId
		{
			get { return _routeId; }
			set
			{
				if (_routeId != value)
				{
					_routeId = value;
					NotifyPropertyChanged(PropertyRouteId);
				}
			}
		}

		public double FromMeasure
		{
			get { return _fromMeasure; }
			set
			{
				double formMeasure = value;
				if (!formMeasure.IsNaNOrInfinity())
				{
					// For example, 1.23456 rounded at 2 digits becomes 1.23.
					formMeasure = Math.Round(formMeasure, _precisionDigits, MidpointRounding.AwayFromZero);
				}

				if (_fromMeasure != formMeasure)
				{
					// NaN != NaN is true, so without this check assigning NaN over NaN would raise
					// a change event with nothing changed.
					if ( !(double.IsNaN(_fromMeasure) && double.IsNaN(formMeasure)) )
					{
						_fromMeasure = formMeasure;
						NotifyPropertyChanged(PropertyFromMeasure);
					}
				}
			}
		}

		public double LowerMeasure
		{
			// If FromMeasure is NaN, the result is NaN. Otherwise it is the smaller measure: from
			// 5 and to 2 gives 2.
			get { return double.IsNaN(_fromMeasure) && !double.IsNaN(_toMeasure) ? _fromMeasure : Math.Min(_fromMeasure, _toMeasure); }
		}

		public double ToMeasure
		{
			get { return _toMeasure; }
			set
			{
				double toMeasure = value;
				if (!toMeasure.IsNaNOrInfinity())
				{
					toMeasure = Math.Round(toMeasure, _precisionDigits, MidpointRounding.AwayFromZero);
				}

				if (_toMeasure != toMeasure)
				{
					if (!(double.IsNaN(_toMeasure) && double.IsNaN(toMeasure)))
					{
						_toMeasure = toMeasure;
						NotifyPropertyChanged(PropertyToMeasure);
					}
				}
			}
		}

		public double HigherMeasure
		{
			// If either measure is NaN, this returns ToMeasure unchanged. Otherwise it is the
			// larger measure: from 5 and to 2 gives 5.
			get { return double.IsNaN(_fromMeasure) || double.IsNaN(_toMeasure) ? _toMeasure : Math.Max(_fromMeasure, _toMeasure); }
		}

		public bool IsRecalibrateRouteDownstream
		{
			get { return _isRecalibrateRouteDownstream; }
			set
			{
				if (_isRecalibrateRouteDownstream != value)
				{
					_isRecalibrateRouteDownstream = value;
					NotifyPropertyChanged(PropertyIsRecalibrateRouteDownstream);
				}
			}
		}

		public bool IsUseWholeRoute
		{
			get { return _isUseWholeRoute; }
			set
			{
				if (_isUseWholeRoute != value)
				{
					_isUseWholeRoute = value;
					NotifyPropertyChanged(PropertyIsUseWholeRoute);
				}
			}
		}

		public IPolyline SourcePolyline
		{
			get { return _sourcePolyline; }
			set 
			{
				// The model owns a private copy, so it releases the old one before storing a clone
				// of the new value.
				_sourcePolyline.ReleaseComObject();
				var clone = value as IClone;
				// A null value, or one without IClone, clears the polyline. The event is raised on
				// every assignment, even when nothing changed.
				if (clone == null)
					_sourcePolyline = null;
				else
					_sourcePolyline = clone.Clone() as IPolyline;
				NotifyPropertyChanged(PropertySourcePolyline); 
			}
		}

		public int PrecisionDigits
		{
			get { return _precisionDigits; }
			set
			{
				if (_precisionDigits != value)
				{
					_precisionDigits = value;
					NotifyPropertyChanged(PropertyPrecisionDigits);

					// Reassigning each measure to itself rounds it at the new precision. Digits
					// dropped by lowering the precision are not restored by raising it again.
					FromMeasure = _fromMeasure;
					ToMeasure = _toMeasure;
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
