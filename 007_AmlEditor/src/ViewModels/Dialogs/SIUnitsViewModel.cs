using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aml.Editor.MVVMBase;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.Dialogs
{
    /// <summary>
    /// Dialog to choose the unit of an attribute from the quantities and units of the unit catalog
    /// (UNECE Recommendation 20). The unit is written as its symbol or as its UNECE code, as
    /// chosen; the configuration gives the default.
    /// </summary>
    public class SIUnitsViewModel : DialogViewModel
    {
        private bool _isSymbol;
        private QuantityViewModel _selectedQuantity;
        private UnitViewModel _selectedUnit;

        /// <summary>
        /// Opens on the attribute's current unit, in the quantity named like the attribute (by its
        /// description or name) if that quantity holds the unit.
        /// </summary>
        public SIUnitsViewModel(AttributeTypeType attribute)
        {
            Title = "Units";
            HasOkButton = true;
            HasCancelButton = true;
            Quantities = UnitCatalog.Quantities.Values.OrderBy(q => q.LongName).ToList();
            IsSymbol = (bool)AMLConfig.Instance.GetPropertyValue(AMLConfig.SET_USE_SI_UNIT);

            var namedQuantities = Quantities.Where(q => q.Name == attribute.Description || q.Name == attribute.Name);
            var unit = attribute.Unit;
            if (string.IsNullOrEmpty(unit))
            {
                SelectedQuantity = namedQuantities.FirstOrDefault();
                return;
            }

            bool IsUnit(UnitViewModel u) => u.Symbol == unit || u.OriginalSymbol == unit || u.Code == unit;
            SelectedQuantity = namedQuantities.FirstOrDefault(q => q.Units.Any(IsUnit))
                               ?? Quantities.FirstOrDefault(q => q.Units.Any(IsUnit));
            SelectedUnit = SelectedQuantity?.Units.FirstOrDefault(IsUnit);
            if (SelectedUnit != null)
                IsSymbol = SelectedUnit.Code != unit;
        }

        public List<QuantityViewModel> Quantities { get; }

        /// <summary>
        /// True to write the unit's symbol, false to write its UNECE code.
        /// </summary>
        public bool IsSymbol
        {
            get => _isSymbol;
            set => Set(ref _isSymbol, value);
        }

        /// <summary>
        /// Choosing another quantity drops a unit that does not belong to it.
        /// </summary>
        public QuantityViewModel SelectedQuantity
        {
            get => _selectedQuantity;
            set
            {
                if (Set(ref _selectedQuantity, value) && SelectedUnit != null && value?.Units.Contains(SelectedUnit) != true)
                    SelectedUnit = null;
            }
        }

        public UnitViewModel SelectedUnit
        {
            get => _selectedUnit;
            set => Set(ref _selectedUnit, value);
        }

        /// <summary>
        /// Puts a symbol read from a catalog cell on one line in composed Unicode form: white
        /// space runs become one blank and the ends are trimmed, e.g. "kg ·\n m" becomes "kg · m".
        /// </summary>
        public static string ReNormalizeUnitString(string unitSymbol)
        {
            if (string.IsNullOrEmpty(unitSymbol))
                return unitSymbol;
            return Regex.Replace(unitSymbol, @"\s+", " ").Trim().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// A quantity of the catalog with its units.
        /// </summary>
        public class QuantityViewModel : ViewModelBase
        {
            private readonly List<UnitViewModel> _units = new();

            /// <summary>
            /// The catalog's text, which can list several names, e.g. "length, breadth, height".
            /// </summary>
            public string LongName { get; set; }

            public string Name { get; set; }

            public IReadOnlyList<UnitViewModel> Units => _units;

            public void AddUnit(UnitViewModel unit)
            {
                _units.Add(unit);
            }

            /// <summary>
            /// The first name of a quantity text without remarks in brackets, e.g. "length,
            /// breadth, height" gives "length" and "angle (plane)" gives "angle".
            /// </summary>
            public static string NormalizeName(string longName)
            {
                var name = Regex.Replace(longName.Split(',')[0], @"\([^)]*\)", " ");
                return Regex.Replace(name, @"\s+", " ").Trim();
            }
        }

        /// <summary>
        /// A unit of the catalog.
        /// </summary>
        public class UnitViewModel : ViewModelBase
        {
            public string Name { get; set; }

            public string Symbol { get; set; }

            /// <summary>
            /// The symbol as the catalog writes it.
            /// </summary>
            public string OriginalSymbol { get; set; }

            /// <summary>
            /// The UNECE common code, e.g. "MTR" for metre.
            /// </summary>
            public string Code { get; set; }

            public string Documentation { get; set; }

            public bool IsSIUnit { get; set; }

            public bool IsPrefix { get; set; }
        }
    }
}
