/*
 * Fills a TextBox auto-complete list from a lookup table data source and converts between display
 * values and key values. RefreshAutoCompleteList caches the latest candidates, which map display
 * strings to keys. GetKeyValue reads that cache first and falls back to the data source when the
 * value is not in it.
 */
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.ArcGIS.Framework;
using System.Windows.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    public class LookupSelection
    {
        /// <summary>
        /// Text shorter than this gets no suggestions, and GetKeyValue returns null for it.
        /// </summary>
        const int MinimumCharactersForIntellisense = 3;
        private LookupTableDataSource _lookupTableSource;

        /// <summary>
        /// Display string to key, taken from the most recent successful auto-complete query; the
        /// cache is only replaced when a refresh runs with enough characters.
        /// </summary>
        private IDictionary<string, object> _candidates;

        /// <summary>
        /// Private, so an instance can only be created with a data source.
        /// </summary>
        private LookupSelection()
        { }

        public LookupSelection(LookupTableDataSource lookupTableSource)
        {
            _lookupTableSource = lookupTableSource;
        }

        private const int AUTO_COMPLETE_RESULTS = 10;

        /// <summary>
        /// With three or more characters, asks the source for up to ten candidates and puts their
        /// display strings into the box's custom source; shorter text clears the source. If the
        /// query returns no candidates, the existing suggestion list is left unchanged.
        /// </summary>
        public void RefreshAutoCompleteList(TextBox textBox)
        {
            if (textBox == null || _lookupTableSource == null) return;

            // Locking on the instance serializes refreshes that share the _candidates cache.
            lock (this)
            {
                if (textBox.Text.Length >= MinimumCharactersForIntellisense)
                {
                    IMouseCursor mouseCursor = new MouseCursor();
                    mouseCursor.SetCursor(2);

                    _candidates = _lookupTableSource.GetCandidates(textBox.Text, AUTO_COMPLETE_RESULTS);

                    if (_candidates != null && _candidates.Count > 0)
                    {
                        AutoCompleteStringCollection autoCompleteStringCollection;
                        // An existing collection is cleared and reused in place, and a new one is
                        // only assigned when the box has none.
                        if (textBox.AutoCompleteCustomSource != null)
                        {
                            autoCompleteStringCollection = textBox.AutoCompleteCustomSource;
                            autoCompleteStringCollection.Clear();
                        }
                        else
                        {
                            autoCompleteStringCollection = new AutoCompleteStringCollection();
                        }

                        foreach (string display in _candidates.Keys)
                        {
                            autoCompleteStringCollection.Add(display);
                        }

                        if (textBox.AutoCompleteCustomSource == null)
                        {
                            textBox.AutoCompleteCustomSource = autoCompleteStringCollection;
                        }
                    }
                }
                else
                {
                    textBox.AutoCompleteCustomSource = null;
                }
            }
        }

        /// <summary>
        /// Retrieve key value from value provided by input
        /// </summary>
        /// <param name="displayValue">Input value to find</param>
        /// <returns>Code value if input value is Name, otherwise key value that is the input</returns>
        public string GetKeyValue(string displayValue)
        {
            // Null or empty input is returned unchanged rather than being looked up.
            if (string.IsNullOrEmpty(displayValue))
            {
                return displayValue;
            }

            if (displayValue.Length < MinimumCharactersForIntellisense)
            {
                return null;
            }

            object key;
            if (_candidates != null && _candidates.TryGetValue(displayValue, out key))
            {
                return key.ToString();
            }

            // Values not in the cached candidates are resolved by the data source.
            return _lookupTableSource.GetKeyValueCandidate(displayValue);
        }

        /// <summary>
        /// Null or empty keys are returned unchanged; other keys are resolved by the data source
        /// with no caching.
        /// </summary>
        public string GetDisplayValue(string keyValue)
        {
            if (string.IsNullOrEmpty(keyValue))
            {
                return keyValue;
            }

            return _lookupTableSource.GetDisplayValueCandidate(keyValue);
        }

    }
}
