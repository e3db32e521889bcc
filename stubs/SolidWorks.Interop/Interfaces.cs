// SolidWorks interop stand-in: the SolidWorks.Interop.sldworks interfaces (IX) that the worker or the add-in names,
// with the members called through them, written from those callers; the X class of each implements its IX. Nullable-oblivious,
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
    object GetOpenDocumentByName(string DocumentName);
    object GetDocumentDependencies2(string Document, bool Traverseflag, bool Searchflag, bool AddReadOnlyInfo);
}

public partial interface IModelDoc2
{
    string GetTitle();
    string GetPathName();
    int GetType();
    bool GetSaveFlag();
    object FirstFeature();
    bool EditRebuild3();
    int SaveAs3(string NewName, int SaveAsVersion, int Options);
    bool Save3(int Options, ref int Errors, ref int Warnings);
    void set_SummaryInfo(int FieldId, string Text);
    object GetConfigurationNames();
    ConfigurationManager ConfigurationManager { get; }
    object SelectionManager { get; }
    object Parameter(string Name);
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
}

public partial interface IFeature
{
    string Name { get; }
    string GetTypeName2();
    bool IsSuppressed();
    object GetDefinition();
    object GetNextFeature();
    object GetFirstSubFeature();
    object GetNextSubFeature();
    EnumDisplayDimensions EnumDisplayDimensions();
    object GetFirstDisplayDimension();
    object GetNextDisplayDimension(object DispDim);
}

public partial interface IWizardHoleFeatureData2
{
    int Type { get; }
    int EndCondition { get; }
    int Standard2 { get; }
    int FastenerType2 { get; }
    string FastenerSize { get; }
    double ThruHoleDiameter { get; }
    double ThruHoleDepth { get; }
    double HoleDiameter { get; }
    double HoleDepth { get; }
    double CounterBoreDiameter { get; }
    double CounterBoreDepth { get; }
    double CounterSinkDiameter { get; }
    double CounterSinkAngle { get; }
    double MidCounterSinkDiameter { get; }
    double MidCounterSinkAngle { get; }
    bool NearSideCounterSink { get; }
    bool FarSideCounterSink { get; }
}

public partial interface IDimension
{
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
