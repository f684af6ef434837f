/*
 * Wraps a property value string and its unit. Values are converted between units through
 * centimetres: the factor in the TO table turns the stored unit into centimetres, and the factor
 * in the FROM table turns centimetres into the requested unit. For example, "2" in "in" asked as
 * "mm" gives 2 × 2.54 = 5.08 cm, then × 10 = 50.8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    public class PropertyValue
    {
        public static Dictionary<String, double> CONVERSION_FACTORS_TO = new Dictionary<String, double>() {
            { "in", 2.54 }, { "ft", 30.48 }, { "cm", 1 }, { "mm", 0.1 }, { "m", 100 } };
        public static Dictionary<String, double> CONVERSION_FACTORS_FROM = new Dictionary<String, double>() {
            { "in", 1 / 2.54 }, { "ft", 1 / 30.48 }, { "cm", 1 }, { "mm", 10 }, { "m", 0.01 } };

        public static String DEFAULT_UNIT = "in";

        String value;
        String unit;



        public PropertyValue(string value)
        {
            this.value = value;
            // The one-argument form keeps no unit of its own and assumes inches.
            unit = DEFAULT_UNIT;
        }

        public PropertyValue(string inputValue, string inputUnit)
        {
            value = inputValue;
            // A null or empty unit falls back to inches. Other units are lowercased so that they
            // match the table keys.
            if (inputUnit == null) inputUnit = "";
            unit = inputUnit.ToLower();
            if (unit == "") unit = DEFAULT_UNIT;
        }
        public string getStringValue()
        {
            return value;
        }

        public double getNumericalValue(string outputUnit)
        {
            // A null output unit returns the raw number. Because the stored unit is already
            // lowercased, the same-unit check ignores case.
            if (outputUnit == null || (outputUnit != null && unit == outputUnit.ToLower()))
            {
                // Parsing uses the invariant culture, so the decimal separator is '.' whatever the
                // machine's locale.
                return double.Parse(value, CultureInfo.InvariantCulture);
            }
            else
            {
                return convertNumericalValue(outputUnit.ToLower());
            }
        }
        public double getNumericalValue()
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        private double convertNumericalValue(string outputUnit)
        {
            // The stored unit must be one of the five table keys, or the conversion throws.
            if (!CONVERSION_FACTORS_TO.ContainsKey(unit))
                throw new Exception("Unknown conversion from \"" + unit + "\" to centimeters");
            double valueInCentimeters = double.Parse(value, CultureInfo.InvariantCulture) * CONVERSION_FACTORS_TO[unit];

            // outputUnit comes lowercased, to match the lowercase keys.
            if (!CONVERSION_FACTORS_FROM.ContainsKey(outputUnit))
                throw new Exception("Unknown conversion from centimeters to \"" + outputUnit + "\"");
            return valueInCentimeters * CONVERSION_FACTORS_FROM[outputUnit];
        }

    }
}
