/*
 * Turns a Hole Wizard feature into an OperationOptionsDto that lists its parameters. Read filters
 * the feature first by type name, then by the wizard's hole type code and end condition. It then
 * appends one parameter per property through Add, whose helpers convert units and format values
 * with the invariant culture. Each parameter's alias is the feature name joined to the key, so a
 * feature named "Hole1" yields "Hole1.HoleDepth".
 */
using System;
using System.Globalization;
using SyviRa.SwAddIn.Api;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SyviRa.SwAddIn.SolidWorks
{
    internal static class SwHoleWizardCapture
    {
        internal static OperationOptionsDto Read(IFeature feature)
        {
            // Features of any other type return null rather than an error; only a HoleWzd feature
            // whose definition cannot be cast throws.
            if (feature.GetTypeName2() != "HoleWzd")
            {
                return null;
            }

            var data = feature.GetDefinition() as IWizardHoleFeatureData2;

            if (data == null)
            {
                throw new InvalidOperationException("No se pueden leer las opciones del Asistente para taladro.");
            }

            // Type codes outside 10 to 30, and end conditions other than blind or through-all,
            // also return null, so callers must treat null as "not captured".
            if (data.Type < 10
                || data.Type > 30
                || data.EndCondition is not ((int)swEndConditions_e.swEndCondBlind
                    or (int)swEndConditions_e.swEndCondThroughAll))
            {
                return null;
            }

            var result = new OperationOptionsDto();

            AddInt("Type", data.Type, feature, result);
            AddInt("EndCondition", data.EndCondition, feature, result);
            AddInt("Standard", data.Standard2, feature, result);
            AddInt("FastenerType", data.FastenerType2, feature, result);
            // A null fastener size becomes an empty string, so the Size parameter is always
            // present.
            Add("Size", "string", "", data.FastenerSize ?? "", feature, result);
            AddLength("ThruHoleDiameter", data.ThruHoleDiameter, feature, result);
            AddLength("ThruHoleDepth", data.ThruHoleDepth, feature, result);
            AddLength("HoleDiameter", data.HoleDiameter, feature, result);
            AddLength("HoleDepth", data.HoleDepth, feature, result);
            AddLength("CounterBoreDiameter", data.CounterBoreDiameter, feature, result);
            AddLength("CounterBoreDepth", data.CounterBoreDepth, feature, result);
            AddLength("CounterSinkDiameter", data.CounterSinkDiameter, feature, result);
            AddAngle("CounterSinkAngle", data.CounterSinkAngle, feature, result);
            AddLength("MidCounterSinkDiameter", data.MidCounterSinkDiameter, feature, result);
            AddAngle("MidCounterSinkAngle", data.MidCounterSinkAngle, feature, result);
            Add("NearSideCounterSink", "boolean", "", data.NearSideCounterSink ? "true" : "false", feature, result);
            Add("FarSideCounterSink", "boolean", "", data.FarSideCounterSink ? "true" : "false", feature, result);

            return result;
        }

        private static void Add(string key, string type, string unit, string value, IFeature feature, OperationOptionsDto result) => result.Parameters.Add(new()
        {
            Key = key,
            Alias = feature.Name + "." + key,
            ValueType = type,
            Unit = unit,
            DefaultValue = value,
        });

        private static void AddInt(string key, int value, IFeature feature, OperationOptionsDto result) => Add(
            key,
            "integer",
            "#",
            value.ToString(CultureInfo.InvariantCulture),
            feature,
            result);

        /// <summary>
        /// Lengths arrive in meters and are stored as millimeters with up to nine decimals, so
        /// 0.0125 becomes "12.5". NaN, infinite or negative values add no parameter, so a key can
        /// be missing from the list.
        /// </summary>
        private static void AddLength(string key, double value, IFeature feature, OperationOptionsDto result)
        {
            if (double.IsFinite(value) && value >= 0)
            {
                Add(key, "number", "mm", (value * 1000).ToString("0.#########", CultureInfo.InvariantCulture), feature, result);
            }
        }

        /// <summary>
        /// Angles arrive in radians, so Math.PI / 2 becomes "90". The same finite, non-negative
        /// filter as for lengths applies.
        /// </summary>
        private static void AddAngle(string key, double value, IFeature feature, OperationOptionsDto result)
        {
            if (double.IsFinite(value) && value >= 0)
            {
                Add(
                    key,
                    "number",
                    "deg",
                    (value * 180 / Math.PI).ToString("0.#########", CultureInfo.InvariantCulture),
                    feature,
                    result);
            }
        }
    }
}
