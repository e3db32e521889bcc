/*
 * Holds an operation's parameters and keeps the Type and EndCondition parameters consistent with
 * each other. When a parameter's DefaultValue changes, the parameter calls back into its owning
 * options object, which rewrites the paired value. Each parameter raises PropertyChanged for its
 * value and for its derived choice list, so bound views refresh. Display names and choices are
 * computed and skipped by JSON serialization.
 */
namespace SyviRa.SwAddIn.Api;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;

public sealed class OperationOptionsDto
{
    /// <summary>
    /// Guards against re-entry: writing the paired value inside Synchronize fires that parameter's
    /// callback again, which would otherwise recurse back and forth.
    /// </summary>
    private bool _synchronizing;

    public string Provider { get; set; } = "holeWizard";
    public int Version { get; set; } = 1;

    public List<OperationParameterDto> Parameters
    {
        get => _parameters;
        set
        {
            // Detaches the callback from the outgoing list first, so dropped parameters stop
            // driving this object. Only items present when the list is assigned get the callback,
            // so items added to it later are not synchronized.
            foreach (var parameter in _parameters)
                parameter.ValueChanged = null;

            _parameters = value ?? [];

            foreach (var parameter in _parameters)
                parameter.ValueChanged = Synchronize;
        }
    }

    private List<OperationParameterDto> _parameters = [];

    /// <summary>
    /// Reacts to a changed parameter by rewriting its partner, using the current Type code.
    /// </summary>
    private void Synchronize(OperationParameterDto changed)
    {
        if (_synchronizing)
            return;

        _synchronizing = true;
        try
        {
            var typeParameter = Parameters.FirstOrDefault(p => p.Key == "Type");
            var endConditionParameter = Parameters.FirstOrDefault(p => p.Key == "EndCondition");
            // The Type value is parsed before the changed key is checked. A missing partner or a
            // non-numeric Type therefore blocks propagation in both directions.
            if (typeParameter is null || endConditionParameter is null ||
                !int.TryParse(typeParameter.DefaultValue, out var wizardType))
                return;

            if (changed.Key == "Type")
            {
                // Codes 10–13 and 22–24 are the blind types, so they set EndCondition to "0" and
                // any other integer sets "1". For example, Type "25" gives "1".
                endConditionParameter.DefaultValue = wizardType is 10 or 11 or 12 or 13 or 22 or 23 or 24 ? "0" : "1";
            }
            else if (changed.Key == "EndCondition")
            {
                // EndCondition "1" moves the type to its through variant and anything else moves
                // it to its blind variant. For example, 10 with "1" becomes 14.
                typeParameter.DefaultValue = WithEndCondition(wizardType, endConditionParameter.DefaultValue == "1")
                    .ToString(CultureInfo.InvariantCulture);
            }
        }
        finally
        {
            _synchronizing = false;
        }
    }

    /// <summary>
    /// Through mode maps each blind code to the first through code of its family. Blind mode folds
    /// both through codes of a family to one blind code, so 15 → 10 → 14 does not return to 15.
    /// Codes outside these tables come back unchanged.
    /// </summary>
    private static int WithEndCondition(int type, bool throughAll) =>
        throughAll
            ? type switch
                {
                    10 => 14,
                    11 => 16,
                    12 => 18,
                    13 => 20,
                    22 => 25,
                    23 => 27,
                    24 => 29,
                    _ => type
                }
            : type switch
                {
                    14 or 15 => 10,
                    16 or 17 => 11,
                    18 or 19 => 12,
                    20 or 21 => 13,
                    25 or 26 => 22,
                    27 or 28 => 23,
                    29 or 30 => 24,
                    _ => type
                };
}

public sealed class OperationParameterDto : INotifyPropertyChanged
{
    private string _defaultValue = string.Empty;

    /// <summary>
    /// Only the owner's Parameters setter assigns this. As an internal field, it is not serialized.
    /// </summary>
    internal Action<OperationParameterDto> ValueChanged;

    public string Key { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string ValueType { get; set; } = string.Empty;

    public string DefaultValue
    {
        get => _defaultValue;
        set
        {
            // An unchanged value returns before any event or callback, which also ends cascades
            // when Synchronize writes a value that is already current.
            if (_defaultValue == value)
                return;

            _defaultValue = value;
            // Choices and HasChoices depend on DefaultValue through the captured-value fallback,
            // so they are announced as well. The owner callback runs last.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultValue)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Choices)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasChoices)));
            ValueChanged?.Invoke(this);
        }
    }

    public string Unit { get; set; } = string.Empty;

    /// <summary>
    /// Unknown keys fall back to the key itself.
    /// </summary>
    [JsonIgnore]
    public string DisplayName =>
        Key switch
        {
            "Type" => "Tipo de taladro",
            "EndCondition" => "Condición final",
            "Standard" => "Estándar",
            "FastenerType" => "Tipo de tornillo",
            "Size" => "Tamaño",
            "ThruHoleDiameter" => "Diámetro pasante",
            "ThruHoleDepth" => "Profundidad pasante",
            "HoleDiameter" => "Diámetro de taladro",
            "HoleDepth" => "Profundidad de taladro",
            "CounterBoreDiameter" => "Diámetro de abocardado",
            "CounterBoreDepth" => "Profundidad de abocardado",
            "CounterSinkDiameter" => "Diámetro de avellanado",
            "CounterSinkAngle" => "Ángulo de avellanado",
            "MidCounterSinkDiameter" => "Diámetro de transición",
            "MidCounterSinkAngle" => "Ángulo de transición",
            "NearSideCounterSink" => "Avellanado de entrada",
            "FarSideCounterSink" => "Avellanado de salida",
            _ => Key
        };

    [JsonIgnore]
    public List<OperationChoiceDto> Choices
    {
        get
        {
            // A new list is built on every read. Type lists codes 10–30, EndCondition lists 0 and
            // 1, boolean parameters list false and true, and all others get none.
            List<OperationChoiceDto> choices = Key == "Type"
                ? new()
                {
                    new("10", "Abocardado · ciego"),
                    new("11", "Abocardado con avellanado intermedio · ciego"),
                    new("12", "Abocardado con avellanado de entrada · ciego"),
                    new("13", "Abocardado con avellanados de entrada e intermedio · ciego"),
                    new("14", "Abocardado · pasante"),
                    new("15", "Abocardado con avellanado de salida · pasante"),
                    new("16", "Abocardado con avellanado intermedio · pasante"),
                    new("17", "Abocardado con avellanados intermedio y de salida · pasante"),
                    new("18", "Abocardado con avellanado de entrada · pasante"),
                    new("19", "Abocardado con avellanados de entrada y salida · pasante"),
                    new("20", "Abocardado con avellanados de entrada e intermedio · pasante"),
                    new("21", "Abocardado con avellanados de entrada, intermedio y salida · pasante"),
                    new("22", "Taladro simple · ciego"),
                    new("23", "Taladro simple con avellanado de entrada · ciego"),
                    new("24", "Avellanado · ciego"),
                    new("25", "Taladro simple · pasante"),
                    new("26", "Taladro simple con avellanado de salida · pasante"),
                    new("27", "Taladro simple con avellanado de entrada · pasante"),
                    new("28", "Taladro simple con avellanados de entrada y salida · pasante"),
                    new("29", "Avellanado · pasante"),
                    new("30", "Avellanado con avellanado de salida · pasante")
                }
                : Key == "EndCondition"
                    ? new() { new("0", "Ciego"), new("1", "Por todo") }
                    : ValueType == "boolean"
                        ? new() { new("false", "No"), new("true", "Sí") }
                        : [];

            // A current value that is not among the fixed choices is appended so a selector can
            // still show it. For example, Type "31" adds ("31", "Valor capturado: 31"). Lists that
            // start empty stay empty.
            if (choices.Count > 0 && choices.All(choice => choice.Value != DefaultValue))
                choices.Add(new OperationChoiceDto(DefaultValue, $"Valor capturado: {DefaultValue}"));

            return choices;
        }
    }

    [JsonIgnore]
    public bool HasChoices => Choices.Count > 0;

    public event PropertyChangedEventHandler PropertyChanged;
}

public sealed record OperationChoiceDto(string Value, string Label);
