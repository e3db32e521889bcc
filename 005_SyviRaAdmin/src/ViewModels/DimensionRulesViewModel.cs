/*
 * Loads a project's dimension rules from the API into editable rows, lets the user change each
 * row's expression, saves only the changed rows and has the server evaluate every rule, writing
 * each result back onto its row. LoadProjectAsync must run first: it sets the project id, and each
 * command returns at once while that id is null. Each command sets IsLoading at the start and
 * clears it in finally. Rows keep their own dirty flag, which only a successful save clears. Test
 * results are matched to rows by Alias.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyviRa.Admin.ViewModels;

// ── DimensionRuleRow ─────────────────────────────────────────────────────────

public sealed class DimensionRuleRow(DimensionRuleDto dto) : INotifyPropertyChanged
{
	public Guid DimensionId { get; } = dto.DimensionId;
	public string ModelDisplayName { get; } = dto.ModelDisplayName;
	public string Alias { get; } = dto.Alias;
	public string SwName { get; } = dto.SwName;
	public double DefaultValue { get; } = dto.DefaultValue;
	public string? Unit { get; } = dto.Unit;

	private string? _expression = dto.Expression;
	/// <summary>
	/// The setter notifies and marks the row dirty only when the value differs. Editing the text
	/// back to its loaded value still leaves IsDirty true.
	/// </summary>
	public string? Expression
	{
		get => _expression;
		set
		{
			if (_expression != value)
			{
				_expression = value;
				OnPropertyChanged();
				IsDirty = true;
				OnPropertyChanged(nameof(IsDirty));
			}
		}
	}

	public string? LastTestResult { get; private set; } = dto.LastTestResult;
	public DateTime? LastTestedAt { get; private set; } = dto.LastTestedAt;
	public bool IsDirty { get; private set; }

	/// <summary>
	/// A null result means the rule has not been tested, so both HasError and HasResult are false.
	/// Any other text is an error only if it begins with "ERROR".
	/// </summary>
	public bool HasError => LastTestResult?.StartsWith("ERROR") == true;
	public bool HasResult => LastTestResult is not null && !HasError;

	/// <summary>
	/// HasError and HasResult are computed from LastTestResult and have no setter of their own, so
	/// their change notifications are raised here.
	/// </summary>
	public void ApplyTestResult(string? result, DateTime? testedAt)
	{
		LastTestResult = result;
		LastTestedAt = testedAt;
		OnPropertyChanged(nameof(LastTestResult));
		OnPropertyChanged(nameof(LastTestedAt));
		OnPropertyChanged(nameof(HasError));
		OnPropertyChanged(nameof(HasResult));
	}

	public void ClearDirty() { IsDirty = false; OnPropertyChanged(nameof(IsDirty)); }

	public event PropertyChangedEventHandler? PropertyChanged;
	private void OnPropertyChanged([CallerMemberName] string? name = null)
		=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

// ── DimensionRulesViewModel ───────────────────────────────────────────────────

public class DimensionRulesViewModel : ObservableObject
{
	private readonly ISyviRaApi _api;

	private bool _isLoading;
	public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

	private string? _statusMessage;
	public string? StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }

	private string _projectName = "(ninguno)";
	public string ProjectName { get => _projectName; set => SetProperty(ref _projectName, value); }

	public ObservableCollection<DimensionRuleRow> Rules { get; } = [];
	public IAsyncRelayCommand SaveAllCommand { get; }
	public IAsyncRelayCommand RefreshCommand { get; }
	public IAsyncRelayCommand TestAllCommand { get; }
	public ObservableCollection<string> AvailableVariables { get; } = [];

	private Guid? _projectId;

	public DimensionRulesViewModel(ISyviRaApi api)
	{
		_api = api;
		SaveAllCommand = new AsyncRelayCommand(SaveAllAsync);
		RefreshCommand = new AsyncRelayCommand(RefreshAsync);
		TestAllCommand = new AsyncRelayCommand(TestAllAsync);
	}

	public async Task LoadProjectAsync(Guid projectId, string projectName)
	{
		_projectId = projectId;
		ProjectName = projectName;
		await RefreshAsync();
	}

	private async Task RefreshAsync()
	{
		if (_projectId is null) return;
		IsLoading = true;
		StatusMessage = null;
		try
		{
			var response = await _api.GetDimensionRulesAsync(_projectId.Value);
			// The list is cleared before Success is checked. A failed response therefore leaves it
			// empty instead of keeping the previous rows, and any unsaved edits are dropped.
			Rules.Clear();
			if (response.Success && response.Data is not null)
			{
				foreach (var dto in response.Data)
					Rules.Add(new DimensionRuleRow(dto));
				StatusMessage = $"{Rules.Count} dimensión(es) cargada(s).";
			}
			else
				StatusMessage = response.Message ?? "Error al cargar reglas.";

			// Cargar variables disponibles para la ayuda contextual
			try
			{
				// Variable loading has its own try, so a failure here keeps the loaded rules and
				// their status message.
				var varsResponse = await _api.GetVariablesAsync(_projectId.Value);
				AvailableVariables.Clear();
				if (varsResponse.Success && varsResponse.Data is not null)
					foreach (var v in varsResponse.Data)
						AvailableVariables.Add(v.Name);
			}
			catch { /* No bloqueante */ }
		}
		catch (Exception ex) { StatusMessage = "Error: " + ex.Message; }
		finally { IsLoading = false; }
	}

	private async Task SaveAllAsync()
	{
		if (_projectId is null) return;
		IsLoading = true;
		StatusMessage = null;
		var saved = 0; var errors = 0;
		try
		{
			// Rows whose save fails stay dirty and are sent again on the next save. For example,
			// with three dirty rows and one failure, the status reads "2 guardada(s), 1
			// error(es)."
			var dirty = Rules.Where(r => r.IsDirty).ToList();
			foreach (var row in dirty)
			{
				try
				{
					// Each row is saved with its own request. An exception counts as one error and
					// does not stop the remaining rows.
					var resp = await _api.UpsertDimensionRuleAsync(_projectId.Value, row.DimensionId, new UpsertDimensionRuleRequest { Expression = row.Expression });
					if (resp.Success) { row.ClearDirty(); saved++; } else errors++;
				}
				catch { errors++; }
			}
			StatusMessage = errors == 0
							? $"{saved} regla(s) guardada(s)."
							: $"{saved} guardada(s), {errors} error(es).";
		}
		finally { IsLoading = false; }
	}

	private async Task TestAllAsync()
	{
		if (_projectId is null) return;
		IsLoading = true;
		StatusMessage = "Probando reglas con valores por defecto de las variables...";
		try
		{
			// Sin valores de prueba — usa defaultValue de cada variable
			var response = await _api.TestDimensionRulesAsync(_projectId.Value, null);
			if (response.Success && response.Data is not null)
			{
				var results = response.Data.Results;
				foreach (var row in Rules)
				{
					// When an alias has no entry, result stays null. The row's previous result is
					// then replaced by null and it shows neither an error nor a result.
					results.TryGetValue(row.Alias, out var result);
					row.ApplyTestResult(result, DateTime.Now);
				}
				// The success count is the size of Results, not the number of rows. Errors come
				// from the separate Errors collection.
				var ok = response.Data.Results.Count;
				var err = response.Data.Errors.Count;
				StatusMessage = err == 0
								? $"✓ {ok} regla(s) evaluada(s) correctamente."
								: $"⚠ {ok} evaluada(s), {err} error(es). Revisa las expresiones marcadas en rojo.";
			}
			else
				StatusMessage = response.Message ?? "Error al probar reglas.";
		}
		catch (Exception ex) { StatusMessage = "Error: " + ex.Message; }
		finally { IsLoading = false; }
	}
}
