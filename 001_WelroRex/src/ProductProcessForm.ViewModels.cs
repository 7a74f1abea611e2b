/*
 * Declares plain data holders: a private TemplateListItem nested in the partial
 * ProductProcessForm, and seven public view models for product attributes, units, unit
 * conversions, barcodes, serial/lot entries, variant groups and variants. Apart from
 * TemplateListItem.ToString, every member is an auto-property with no validation, defaults or
 * behaviour, so callers must fill in and check all values themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.Entity;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid.Columns;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;

namespace WelroRex
{
    /// <summary>
    /// Ürün process (Yeni/Düzenle) formu
    /// </summary>
    public partial class ProductProcessForm : BaseProcessForm
    {
        #region Nested ViewModels

        /// <summary>
        /// Only ProductProcessForm can reach this class because it is private and nested.
        /// </summary>
        private class TemplateListItem
        {
            public int ID { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// List controls that show items through ToString will display Name; an unset Name
            /// gives null text.
            /// </summary>
            public override string ToString() => Name;
        }

        #endregion
    }

    #region ViewModels

    /// <summary>
    /// Ürün özelliği ViewModel
    /// </summary>
    public class ProductAttributeViewModel
    {
        public int AttributeId { get; set; }
        public string AttributeName { get; set; }
        /// <summary>
        /// DataType and DataTypeName are separate, independently set properties, so nothing keeps
        /// the display name in step with the enum.
        /// </summary>
        public AttributeDataType DataType { get; set; }
        public string DataTypeName { get; set; }
        public bool IsRequired { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Not initialised, so it stays null until a caller assigns a list.
        /// </summary>
        public List<string> Options { get; set; }
    }

    /// <summary>
    /// Ürün birimi ViewModel
    /// </summary>
    public class ProductUnitViewModel
    {
        public int ID { get; set; }
        public int UnitId { get; set; }
        public string UnitName { get; set; }
        public bool IsBaseUnit { get; set; }
    }

    /// <summary>
    /// Ürün dönüşümü ViewModel
    /// </summary>
    public class ProductUnitConversionViewModel
    {
        public int ID { get; set; }
        public int FromUnitId { get; set; }
        public string FromUnitName { get; set; }
        public int ToUnitId { get; set; }
        public string ToUnitName { get; set; }
        /// <summary>
        /// Held as decimal, so fractional rates keep exact decimal digits without binary rounding.
        /// </summary>
        public decimal ConversionRate { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Ürün barkodu ViewModel
    /// </summary>
    public class ProductBarcodeViewModel
    {
        public int ID { get; set; }
        public int UnitId { get; set; }
        public string UnitName { get; set; }
        public string Barcode { get; set; }
    }

    /// <summary>
    /// Seri/Lot ViewModel
    /// </summary>
    public class SerialLotViewModel
    {
        public int ID { get; set; }
        public string Number { get; set; }
        public string StatusText { get; set; }
        public string WarehouseName { get; set; }
        /// <summary>
        /// Nullable, so an entry may have no expiry date.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Varyant Grubu ViewModel (Renkler, Bedenler vb.)
    /// </summary>
    public class VariantGroupViewModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ValuesText { get; set; }
    }

    /// <summary>
    /// Varyant ViewModel
    /// </summary>
    public class VariantViewModel
    {
        public int ID { get; set; }
        public string Combination { get; set; }
        public string ValueCombination { get; set; }
        public string Code { get; set; }
        public string Barcode { get; set; }
        /// <summary>
        /// Nullable, so a variant can have no price of its own, unlike ConversionRate, which always
        /// holds a value.
        /// </summary>
        public decimal? Price { get; set; }
        public bool IsActive { get; set; }
    }

    #endregion
}
