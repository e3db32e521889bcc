using System;
using System.Collections.Generic;

namespace SyviRa.Rules;

/// <summary>
/// 規則執行時的全域變數容器
/// 這個類別會的實例會被傳遞給動態編譯的規則程式碼
/// </summary>
public class RuleGlobals
{
    /// <summary>
    /// 所有可用的變數（keys 為變數唯一識別碼）
    /// </summary>
    public Dictionary<string, object> Variables { get; set; } = new();

    /// <summary>
    /// 取得變數值
    /// </summary>
    /// <typeparam name="T">變數的 .NET 型別</typeparam>
    /// <param name="name">變數名稱（Variable UID）</param>
    /// <returns>變數值</returns>
    /// <exception cref="KeyNotFoundException">變數不存在時拋出</exception>
    /// <exception cref="InvalidCastException">型別轉換失敗時拋出</exception>
    public T Get<T>(string name)
    {
        // A missing key throws rather than returning a default, so scripts that may lack a
        // variable should check Has first.
        if (!Variables.TryGetValue(name, out var value))
        {
            throw new KeyNotFoundException($"Variable '{name}' not found in context.");
        }

        // A direct type match returns the stored object without conversion; a stored null never
        // matches and falls through to ChangeType.
        if (value is T typedValue)
        {
            return typedValue;
        }

        // 嘗試轉換型別（例如 decimal to double）
        try
        {
            // Convert.ChangeType needs IConvertible, so numeric widening such as decimal 2.5m to
            // double 2.5 works, but arbitrary objects or nullable targets fail here.
            return (T)Convert.ChangeType(value, typeof(T));
        }
        catch
        {
            // Any conversion failure, including format or overflow errors, is rethrown as
            // InvalidCastException naming the variable and both types.
            throw new InvalidCastException(
                $"Cannot convert variable '{name}' of type {value?.GetType().Name ?? "null"} to {typeof(T).Name}.");
        }
    }

    /// <summary>
    /// 檢查變數是否存在
    /// </summary>
    /// <param name="name">變數名稱</param>
    /// <returns>true 如果變數存在</returns>
    public bool Has(string name)
    {
        return Variables.ContainsKey(name);
    }

    /// <summary>
    /// 設定變數值（通常由 RuleEngine 內部使用，規則撰寫者通常不會用到）
    /// </summary>
    public void Set(string name, object value)
    {
        Variables[name] = value;
    }

    /// <summary>
    /// 條件判斷輔助方法（提供更簡潔的語法）
    /// </summary>
    public T IF<T>(bool condition, T thenValue, T elseValue)
    {
        return condition ? thenValue : elseValue;
    }

    /// <summary>
    /// 查表輔助方法
    /// </summary>
    public T LOOKUP<TKey, T>(Dictionary<TKey, T> dictionary, TKey key, T defaultValue = default!) where TKey : notnull
    {
        return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
    }

    /// <summary>
    /// 數值限制輔助方法
    /// </summary>
    public double CLAMP(double value, double min, double max)
    {
        // If min exceeds max, min wins: CLAMP(5, 10, 0) returns 10.
        return Math.Max(min, Math.Min(max, value));
    }

    /// <summary>
    /// 四捨五入輔助方法
    /// </summary>
    public double ROUND(double value, int decimals = 0)
    {
        // Math.Round defaults to banker's rounding, so ROUND(2.5) gives 2 and ROUND(3.5) gives 4.
        return Math.Round(value, decimals);
    }
}
