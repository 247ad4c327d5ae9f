using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// <para>Represents a group search request.</para>
/// </summary>
public class NimbleBridge_GroupSearchRequest
{
    public enum SearchMode
    {
        SHOW_ALL = 0,
        FREE_TO_JOIN_ONLY = 1,
        INTERACTABLE = 2,
    }
    public class AttributeFilters
    {
        private List<string> queryParamValues = new List<string>();

        /// <summary>
        /// <para>Adds an equality filter to the query.</para>
        /// </summary>
        /// <param name="attributeName">Name of the group attribute, cannot be empty-string or null.</param>
        /// <param name="value">Value of the attribute.</param>
        /// <returns>True if filter was added, false if arguments were invalid</returns>
        public bool AddFilter(string attributeName, int value)
        {
            if (string.IsNullOrEmpty(attributeName))
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            queryParamValues.Add(attributeName + "=" + value);
            return true;
        }
            
        /// <summary>
        /// <para>Adds a range based filter to the query. </para>
        ///
        /// <para>Groups matching this additional query will be included in search result.</para> 
        /// </summary>
        /// <param name="attributeName">Name of the group attribute.</param>
        /// <param name="minValue">Inclusive lower bound attribute value threshold.</param>
        /// <param name="maxValue">Inclusive upper bound attribute value threshold.</param>
        /// <returns>True if filter was added, false if arguments were invalid</returns>
        public bool AddFilter(string attributeName, int minValue, int maxValue)
        {
            if (string.IsNullOrEmpty(attributeName))
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            if (minValue >= maxValue)
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute minValue must be less than maxValue.");
                return false;
            }
            queryParamValues.Add(attributeName + "=" + minValue + ":" + maxValue);
            return true;
        }

        /// <summary>
        /// <para>Adds a range based filter to the query accepting unbounded ranges. </para>
        ///
        /// <para>Groups matching this additional query will be included in search result.</para>
        ///
        /// <para>If both hasMinValue and hasMaxValue are specified then minValue must be smaller than maxValue.</para> 
        /// </summary>
        /// <param name="attributeName">Name of the group attribute.</param>
        /// <param name="hasMinValue">Lower bounding is enabled for this range when this is true.</param>
        /// <param name="minValue">Inclusive lower bound attribute value threshold.</param>
        /// <param name="hasMaxValue">Upper bounding is enabled for this range when this is true.</param>
        /// <param name="maxValue">Inclusive upper bound attribute value threshold.</param>
        /// <returns>True if filter was added, false if arguments were invalid</returns>
        public bool AddFilter(string attributeName, bool hasMinValue, int minValue, bool hasMaxValue, int maxValue)
        {
            if (string.IsNullOrEmpty(attributeName))
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            if (hasMinValue && hasMaxValue && minValue >= maxValue)
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute minValue must be less than maxValue.");
                return false;
            }
            if (!hasMinValue && !hasMaxValue)
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute range filter must contain either minValue or maxValue.");
                return false;
            }
            string filter = attributeName + "=";
            if (hasMinValue)
            {
                filter += minValue;
            }
            filter += ":";
            if (hasMaxValue)
            {
                filter += maxValue;
            }
            queryParamValues.Add(filter);
            return true;
        }

        /// <summary>
        /// <para>Adds an equality filter to the search query.</para>
        /// </summary>
        /// <param name="attributeName">Name of the group attribute.</param>
        /// <param name="value">Value of the attribute.</param>
        /// <returns>True if filter was added, false if arguments were invalid</returns>
        public bool AddFilter(string attributeName, double value)
        {
            if (string.IsNullOrEmpty(attributeName))
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            queryParamValues.Add(attributeName + "=" + value.ToString(CultureInfo.InvariantCulture));
            return true;
        }
            
        /// <summary>
        /// <para>Adds a range based filter to the search query. </para>
        ///
        /// <para>Groups matching this additional query will be included in search result.</para> 
        /// </summary>
        /// <param name="attributeName">Name of the group attribute.</param>
        /// <param name="minValue">Inclusive lower bound attribute value threshold.</param>
        /// <param name="maxValue">Inclusive upper bound attribute value threshold.</param>
        /// <returns>True if filter was added, false if arguments were invalid</returns>
        public bool AddFilter(string attributeName, double minValue, double maxValue)
        {
            if (string.IsNullOrEmpty(attributeName))
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            if (minValue >= maxValue)
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute minValue must be less than maxValue.");
                return false;
            }
            queryParamValues.Add(attributeName + "=" + minValue.ToString(CultureInfo.InvariantCulture) + ":" + maxValue.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// <para>Adds a range based filter to the search query accepting unbounded ranges. </para>
        ///
        /// <para>Groups matching this additional query will be included in search result.</para>
        ///
        /// <para>If both hasMinValue and hasMaxValue are specified then minValue must be smaller than maxValue.</para> 
        /// </summary>
        /// <param name="attributeName">Name of the group attribute.</param>
        /// <param name="hasMinValue">Lower bounding is enabled for this range when this is true.</param>
        /// <param name="minValue">Inclusive lower bound attribute value threshold.</param>
        /// <param name="hasMaxValue">Upper bounding is enabled for this range when this is true.</param>
        /// <param name="maxValue">Inclusive upper bound attribute value threshold.</param>
        /// <returns>True if filter was added, false if arguments were invalid</returns>
        public bool AddFilter(string attributeName, bool hasMinValue, double minValue, bool hasMaxValue, double maxValue)
        {
            if (string.IsNullOrEmpty(attributeName))
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            if (hasMinValue && hasMaxValue && minValue >= maxValue)
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute minValue must be less than maxValue.");
                return false;
            }
            if (!hasMinValue && !hasMaxValue)
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute range filter must contain either minValue or maxValue.");
                return false;
            }
            string filter = attributeName + "=";
            if (hasMinValue)
            {
                filter += minValue.ToString(CultureInfo.InvariantCulture);
            }
            filter += ":";
            if (hasMaxValue)
            {
                filter += maxValue.ToString(CultureInfo.InvariantCulture);
            }
            queryParamValues.Add(filter);
            return true;
        }

        /// <summary>
        /// <para>Adds a string match based filter to the search query.</para>
        ///
        /// <para>Groups matching this additional query will be included in search result.</para> 
        /// </summary>
        /// <param name="attributeName">Name of the group attribute.</param>
        /// <param name="value">Required attribute value.</param>
        /// <returns>True if filter was added, false if arguments were invalid</returns>
        public bool AddFilter(string attributeName, string value)
        {
            if (string.IsNullOrEmpty(attributeName))
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            queryParamValues.Add(attributeName + "=" + value);
            return true;
        }
            
        /// <summary>
        /// <para>Adds a raw string based filter to the query. </para>
        ///
        /// <para>Groups matching this additional query will be included in search result.</para> 
        /// </summary>
        /// <param name="queryParamValue">Additional query parameter value to use for filtering the results. Must not be empty-string or null.
        /// For pre-defined attributes, the string attributeName=value must be used.
        /// For numeric attributes, value can also specify an inclusive range (:), e.g. attributeName=1:2.</param>
        /// <returns>True if filter was added, false if arguments were invalid</returns>
        public bool AddFilter(string queryParamValue)
        {
            if (string.IsNullOrEmpty(queryParamValue))
            {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            queryParamValues.Add(queryParamValue);
            return true;
        }
        
        internal List<string> QueryParamValues
        {
            get { return queryParamValues; }
        }
    }

    public SearchMode mode = SearchMode.SHOW_ALL;

    public AttributeFilters attributeFilters = new AttributeFilters();

    /// <summary>
    /// Type to restrict results by, or all types if null.
    /// </summary>
    public string typeId;

    /// <summary>
    /// <para>If specified, only groups with this substring in their name will be included in the results.</para>
    /// </summary>
    public string partialName;

    /// <summary>
    /// If true, the results will exclude groups that have reached maximum membership.
    /// </summary>
    public bool excludeFull;
        
    /// <summary>
    /// <para>Sorts the search result on this attribute.</para>
    /// </summary>
    public string sortByAttributeName;

    /// <summary>
    /// <para>If sorting by attribute is enabled this determines if it is ascending or descending.</para> 
    /// </summary>
    public bool sortAscending;
}
