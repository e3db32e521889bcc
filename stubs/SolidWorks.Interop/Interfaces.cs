// SolidWorks interop stand-in: the SolidWorks.Interop.sldworks interfaces (IX) that the worker or the add-in names,
// with the members they call, written from those callers; the X class of each implements its IX. Nullable-oblivious,
// as a COM interop assembly is. Not the real SolidWorks interop.
#nullable disable
namespace SolidWorks.Interop.sldworks;

public delegate int DSldWorksEvents_ActiveDocChangeNotifyEventHandler();

public delegate int DSldWorksEvents_FileOpenNotifyEventHandler(string FileName);

public partial interface ISldWorks
{
    object ActiveDoc { get; }
    object ActivateDoc3(string Name, bool UseUserPreferences, int Option, ref int Errors);
    ModelDoc2 OpenDoc6(string FileName, int Type, int Options, string Configuration, ref int Errors, ref int Warnings);
    void CloseDoc(string Name);
    bool CloseAllDocuments(bool IncludeUnsaved);
    object GetOpenDocumentByName(string DocumentName);
    object GetDocumentDependencies2(string Document, bool Traverseflag, bool Searchflag, bool AddReadOnlyInfo);
    bool ReplaceReferencedDocument(string ReferencingDocument, string ReferencedDocument, string NewReference);
    object GetMathUtility();
    bool GetUserPreferenceToggle(int UserPreferenceValue);
    void SetUserPreferenceToggle(int UserPreferenceValue, bool OnFlag);
    int GetUserPreferenceIntegerValue(int UserPreferenceValue);
    bool SetUserPreferenceIntegerValue(int UserPreferenceValue, int Value);
    string RevisionNumber();
    void ExitApp();
}

public partial interface IModelDoc2
{
    string GetTitle();
    string GetPathName();
    int GetType();
    bool GetSaveFlag();
    object FirstFeature();
    bool EditRebuild3();
    bool ForceRebuild3(bool TopOnly);
    int SaveAs3(string NewName, int SaveAsVersion, int Options);
    bool Save3(int Options, ref int Errors, ref int Warnings);
    void set_SummaryInfo(int FieldId, string Text);
    object GetConfigurationNames();
    ConfigurationManager ConfigurationManager { get; }
    object SelectionManager { get; }
    object Parameter(string Name);
    Dimension IParameter(string Name);
    void ClearSelection2(bool All);
    void EditSketch();
    void SketchAddConstraints(string IdStr);
    object AddHorizontalDimension2(double X, double Y, double Z);
    SketchManager SketchManager { get; }
    ModelDocExtension Extension { get; }
}

public partial interface ISelectionMgr
{
    int GetSelectedObjectCount2(int Mark);
    int GetSelectedObjectType3(int Index, int Mark);
    object GetSelectedObject6(int Index, int Mark);
}

public partial interface IConfigurationManager
{
    Configuration ActiveConfiguration { get; }
}

public partial interface ICustomPropertyManager
{
    object GetNames();
    int Get6(string FieldName, bool UseCached, out string ValOut, out string ResolvedValOut, out bool WasResolved, out bool LinkToProperty);
    int Add3(string FieldName, int FieldType, string FieldValue, int OverwriteExisting);
}

public partial interface IFeature
{
    string Name { get; }
    string GetTypeName2();
    int GetID();
    bool IsSuppressed();
    bool SetSuppression2(int SuppressionState, int Config_opt, object Config_names);
    object GetDefinition();
    bool ModifyDefinition(object Definition, object TopDoc, object Component);
    int GetErrorCode2(out bool IsWarning);
    object GetNextFeature();
    object GetFirstSubFeature();
    object GetNextSubFeature();
    object GetSpecificFeature2();
    object GetFaces();
    bool Select2(bool Append, int Mark);
    EnumDisplayDimensions EnumDisplayDimensions();
    object GetFirstDisplayDimension();
    object GetNextDisplayDimension(object DispDim);
}

public partial interface IWizardHoleFeatureData2
{
    int Type { get; set; }
    int EndCondition { get; set; }
    int Standard2 { get; }
    int FastenerType2 { get; }
    string FastenerSize { get; }
    double ThruHoleDiameter { get; set; }
    double ThruHoleDepth { get; set; }
    double HoleDiameter { get; set; }
    double HoleDepth { get; set; }
    double CounterBoreDiameter { get; set; }
    double CounterBoreDepth { get; set; }
    double CounterSinkDiameter { get; set; }
    double CounterSinkAngle { get; set; }
    double MidCounterSinkDiameter { get; set; }
    double MidCounterSinkAngle { get; set; }
    bool NearSideCounterSink { get; set; }
    bool FarSideCounterSink { get; set; }
    int GetSketchPointCount();
    bool ChangeStandard(int Standard, int FastenerType, string FastenerSize);
    bool AccessSelections(object TopDoc, object Component);
    void ReleaseSelectionAccess();
}

public partial interface IDimension
{
    string Name { get; set; }
    string FullName { get; }
    double GetSystemValue2(string Config_name);
    object GetSystemValue3(int WhichConfigurations, object Config_names);
    int SetSystemValue3(double NewValue, int WhichConfigurations, object Config_names);
}

public partial interface IDisplayDimension
{
    Dimension GetDimension2(int Index);
    int Type2 { get; }
}
