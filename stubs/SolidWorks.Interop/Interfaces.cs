// SolidWorks interop stand-in: the SolidWorks.Interop.sldworks interfaces (IX) with the members the worker and the
// add-in call, written from those callers. Each X class of this stand-in implements its IX. Nullable-oblivious,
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
    string get_SummaryInfo(int FieldId);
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

public partial interface IPartDoc
{
    object FeatureByName(string Name);
    object GetBodies2(int BodyType, bool BVisibleOnly);
}

public partial interface IAssemblyDoc
{
    object FeatureByName(string Name);
}

public partial interface IDrawingDoc
{
    object GetCurrentSheet();
    object GetSheetNames();
    bool ActivateSheet(string Name);
    object GetFirstView();
}

public partial interface IModelDocExtension
{
    CustomPropertyManager get_CustomPropertyManager(string ConfigName);
    PackAndGo GetPackAndGo();
    object SavePackAndGo(PackAndGo PackAndGo);
    bool DeleteSelection2(int Options);
    bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings);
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

public partial interface IConfiguration
{
    string Name { get; set; }
}

public partial interface ICustomPropertyManager
{
    object GetNames();
    int Get6(string FieldName, bool UseCached, out string ValOut, out string ResolvedValOut, out bool WasResolved, out bool LinkToProperty);
    int Add3(string FieldName, int FieldType, string FieldValue, int OverwriteExisting);
    int Set2(string FieldName, string FieldValue);
    int Delete2(string FieldName);
}

public partial interface IPackAndGo
{
    bool IncludeDrawings { get; set; }
    bool IncludeToolboxComponents { get; set; }
    bool IncludeSimulationResults { get; set; }
    bool FlattenToSingleFolder { get; set; }
    bool GetDocumentNames(out object DocumentNames);
    bool SetSaveToName(bool SaveToOneFolder, string SaveToFolderName);
    bool SetDocumentSaveToNames(object DocumentSaveToNames);
}

public partial interface IFeature
{
    string Name { get; set; }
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

public partial interface IEnumDisplayDimensions
{
    void Reset();
    void Next(int Celt, out DisplayDimension Rgelt, ref int PceltFetched);
}

public partial interface ISketch
{
    object GetSketchPoints2();
    object GetSketchSegments();
    bool Is3D();
    MathTransform ModelToSketchTransform { get; set; }
}

public partial interface ISketchPoint
{
    double X { get; set; }
    double Y { get; set; }
    double Z { get; set; }
    bool Select4(bool Append, object Data);
}

public partial interface ISketchSegment
{
    bool Select4(bool Append, object Data);
}

public partial interface ISketchManager
{
    object ActiveSketch { get; }
    bool AddToDB { get; set; }
    void InsertSketch(bool UpdateEditRebuild);
    SketchPoint CreatePoint(double X, double Y, double Z);
    SketchSegment CreateLine(double X1, double Y1, double Z1, double X2, double Y2, double Z2);
}

public partial interface ISheet
{
    string GetName();
    object GetProperties2();
    bool SetScale(double Numerator, double Denominator, bool FirstAngle, bool UpdateViews);
}

public partial interface IView
{
    string Name { get; set; }
    object GetNextView();
    object GetBaseView();
    int UseSheetScale { get; set; }
    bool UseParentScale { get; set; }
    double ScaleDecimal { get; }
    object Position { get; set; }
    bool PositionLocked { get; set; }
    object GetOutline();
    object GetLines4(short Options);
    object GetAnnotations();
    object GetVisibleEntities2(object Component, int EntityType);
}

public partial interface IAnnotation
{
    int Visible { get; set; }
    object GetDisplayData();
    object GetPosition();
    bool SetPosition2(double X, double Y, double Z);
}

public partial interface IDisplayData
{
    int GetLineCount();
    object GetLineAtIndex3(int Index);
    int GetTextCount();
    string GetTextAtIndex(int Index);
    object GetTextPositionAtIndex(int Index);
    double GetTextHeightAtIndex(int Index);
    double GetTextAngleAtIndex(int Index);
}

public partial interface IBody2
{
    object GetFaces();
}

public partial interface IFace2
{
    object GetSurface();
    object GetEdges();
}

public partial interface ISurface
{
    bool IsCone();
    bool IsCylinder();
    object CylinderParams { get; }
}

public partial interface IEdge
{
    object GetCurve();
    object GetStartVertex();
    object GetEndVertex();
}

public partial interface ICurve
{
    bool IsCircle();
    bool IsLine();
    object CircleParams { get; }
    object LineParams { get; }
}

public partial interface IVertex
{
    object GetPoint();
}

public partial interface IMathUtility
{
    object CreatePoint(object ArrayDataIn);
}

public partial interface IMathPoint
{
    object ArrayData { get; set; }
    object MultiplyTransform(MathTransform Transform);
}

public partial interface IMathTransform
{
    object ArrayData { get; set; }
    object Inverse();
}
