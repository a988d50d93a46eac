using System;
using System.Globalization;

/// <summary>
/// Edit protocol of an input field holding a measurement in <see cref="unit"/>: the field is edited as a plain
/// number, which may be a sum such as "2.4+0.35" (the numpad accepts + - = and .), and the result of the edit
/// is kept in <see cref="finalValue"/>.
/// </summary>
public sealed class EditValueProtocol : APEXInputField.EditProtocol
{
    public string unit { get; private set; }

    /// <summary>
    /// The value the last edit came to, without the unit; the edited text when it wasn't a number.
    /// </summary>
    public string finalValue { get; private set; }

    public EditValueProtocol(string unit)
    {
        this.unit = unit ?? string.Empty;
        finalValue = string.Empty;
    }

    internal override void OnClicked()
    {
        if (field == null)
            return;

        // The unit is stripped on click, so only the number is edited.
        var text = RemoveUnit(field.text);
        if (text != field.text)
        {
            field.text = text;
        }
    }

    internal override void OnEndEdit(string str)
    {
        float value;
        if (TryEvaluate(RemoveUnit(str), out value))
        {
            // Rounded to 3 places and written with "." in any culture. For example, "2.4+0.35 m"
            // gives "2.75", and the field shows it without the unit.
            finalValue = Math.Round(value, 3).ToString(CultureInfo.InvariantCulture);
            if (field != null && field.text != finalValue)
            {
                field.text = finalValue;
            }
        }
        else
        {
            // Text that is not a number is kept as typed, unit included.
            finalValue = str;
        }
    }

    internal override void OnValueChanged(string str)
    {
        // While typing, finalValue is the raw text minus the unit; it is evaluated only at the end
        // of the edit.
        finalValue = RemoveUnit(str);
    }

    private string RemoveUnit(string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        text = text.Trim();
        // The unit is stripped only as an exact, case-sensitive suffix. An empty unit is never
        // stripped.
        if (unit.Length > 0 && text.EndsWith(unit, StringComparison.Ordinal))
        {
            text = text.Substring(0, text.Length - unit.Length).TrimEnd();
        }
        return text;
    }

    /// <summary>
    /// Reads a number, or a sum and difference of numbers, ending with an optional "=".
    /// </summary>
    private static bool TryEvaluate(string text, out float value)
    {
        value = 0f;
        // Spaces and trailing '=' are dropped. "=" alone becomes empty and fails.
        text = text.Replace(" ", string.Empty).TrimEnd('=');
        if (text.Length == 0)
            return false;

        var i = 0;
        var terms = 0;
        while (i < text.Length)
        {
            var sign = 1f;
            // A run of signs folds into one, so "5--2" gives 7.
            while (i < text.Length && (text[i] == '+' || text[i] == '-'))
            {
                if (text[i] == '-')
                    sign = -sign;
                i++;
            }

            var start = i;
            while (i < text.Length && text[i] != '+' && text[i] != '-')
                i++;

            float term;
            // An empty term fails, so "5+" is rejected. A '-' inside an exponent splits the
            // number, so "1e-3" fails.
            if (!float.TryParse(text.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out term))
                return false;

            value += sign * term;
            terms++;
        }
        return terms > 0;
    }
}
