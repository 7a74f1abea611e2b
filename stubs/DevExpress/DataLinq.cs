// Part of the DevExpress stand-in (stubs/DevExpress): LinqServerModeSource, a grid data source over an IQueryable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DevExpress.Data.Linq
{
    /// <summary>
    /// Grid data source over a query (an EF IQueryable). DevExpress pages the query on the server as the grid scrolls;
    /// here the query runs once when the grid asks for the rows, and again after Reload.
    /// </summary>
    public partial class LinqServerModeSource : Component, IListSource
    {
        private IQueryable queryableSource;
        private IList rows;

        public string KeyExpression { get; set; } = string.Empty;

        public string DefaultSorting { get; set; } = string.Empty;

        public Type ElementType { get; set; }

        public IQueryable QueryableSource
        {
            get { return queryableSource; }
            set
            {
                queryableSource = value;
                if (value != null && ElementType == null) ElementType = value.ElementType;
                rows = null;
            }
        }

        public bool ContainsListCollection => false;

        /// <summary>The query's rows, as a list of its element type.</summary>
        public IList GetList()
        {
            if (rows == null)
            {
                var type = ElementType ?? queryableSource?.ElementType ?? typeof(object);
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                if (queryableSource != null)
                {
                    try
                    {
                        foreach (var row in queryableSource) list.Add(row);
                    }
                    catch (Exception ex) when (OnExceptionThrown(ex))
                    {
                    }
                }
                rows = list;
            }
            return rows;
        }

        /// <summary>Runs the query again the next time the grid asks for the rows.</summary>
        public void Reload()
        {
            rows = null;
        }
    }
}
