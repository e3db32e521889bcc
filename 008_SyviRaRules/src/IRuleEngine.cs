using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SyviRa.Rules;

/// <summary>
/// 規則引擎介面：負責動態編譯與執行使用 C# Script 撰寫的規則集合
/// </summary>
public interface IRuleEngine
{
    /// <summary>
    /// 執行一組規則，並以輸入的變數快照計算出各規則的結果
    /// </summary>
    /// <param name="rules">規則字典：Key=VariableName，Value=C# Script Source</param>
    /// <param name="inputs">輸入變數：Key=Variable UID，Value=變數值（使用 .NET Native Type）</param>
    /// <param name="cancellationToken">取消標記，用於控制規則執行的最大允許時間</param>
    /// <returns>執行結果，包含所有計算出的變數值</returns>
    Task<RuleEvaluationResult> EvaluateAsync(
        Dictionary<string, string> rules,
        Dictionary<string, object> inputs,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 增量評估：只重新評估受影響的規則，並從 cache 中拉取其餘（unchanged）的 outputs。
    /// 若需求只有變更少數 inputs，可大幅減少執行規則的數量與時間。
    /// </summary>
    Task<RuleEvaluationResult> EvaluateIncrementalAsync(
        Dictionary<string, string> rules,
        RuleEvaluationResult previousResults,
        Dictionary<string, object> changedInputs,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Cached outputs are what EvaluateIncrementalAsync draws unchanged results from; after
    /// clearing, later incremental calls cannot reuse earlier outputs from the cache.
    /// </summary>
    void ClearCache();
}
