// SolidWorks interop stand-in: the swconst enums the worker and the add-in use, with values of this stand-in's
// own choosing (the in-memory application interprets them). Not the real SolidWorks constants library.
namespace SolidWorks.Interop.swconst;

/// <summary>
/// Only these document types are declared, whereas SolidWorks' own enum declares further ones.
/// </summary>
public enum swDocumentTypes_e
{
    swDocNONE = 0,
    swDocPART = 1,
    swDocASSEMBLY = 2,
    swDocDRAWING = 3,
}

[Flags]
public enum swOpenDocOptions_e
{
    swOpenDocOptions_Silent = 1,
}

[Flags]
public enum swSaveAsOptions_e
{
    swSaveAsOptions_Silent = 1,
    swSaveAsOptions_Copy = 2,
}

public enum swSaveAsVersion_e
{
    swSaveAsCurrentVersion = 0,
}

/// <summary>
/// Only three load-error flags are declared, whereas SolidWorks' own enum has many more, so other
/// error bits from it have no name here.
/// </summary>
[Flags]
public enum swFileLoadError_e
{
    swGenericError = 1,
    swFileNotFoundError = 2,
    swInvalidFileTypeError = 1024,
}

[Flags]
public enum swFileSaveError_e
{
    swGenericSaveError = 1,
    swFileNameEmpty = 4,
}

public enum swSummInfoField_e
{
    swSumInfoTitle = 0,
}

/// <summary>
/// swUserDecision, which is 0 in SolidWorks, is not declared here, so a zero option names no
/// member.
/// </summary>
public enum swRebuildOnActivation_e
{
    swDontRebuildActiveDoc = 1,
    swRebuildActiveDoc = 2,
}

public enum swSelectType_e
{
    swSelNOTHING = 0,
    swSelDIMENSIONS = 14,
    swSelEXTSKETCHSEGS = 15,
    swSelBODYFEATURES = 22,
    swSelFTRFOLDER = 94,
}

public enum swDimensionType_e
{
    swLinearDimension = 2,
    swAngularDimension = 3,
    swScalarDimension = 13,
}

public enum swInConfigurationOpts_e
{
    swThisConfiguration = 1,
}

public enum swSetValueInConfiguration_e
{
    swSetValue_InThisConfiguration = 1,
}

public enum swSetValueReturnStatus_e
{
    swSetValue_Successful = 0,
    swSetValue_Failure = 1,
    swSetValue_InvalidValue = 2,
}

public enum swEndConditions_e
{
    swEndCondBlind = 0,
    swEndCondThroughAll = 1,
}

public enum swFeatureSuppressionAction_e
{
    swSuppressFeature = 0,
    swUnSuppressFeature = 1,
}

public enum swBodyType_e
{
    swSolidBody = 0,
}

public enum swAnnotationVisibility_e
{
    swAnnotationVisible = 0,
    swAnnotationHidden = 1,
}

public enum swViewEntityType_e
{
    swViewEntityType_Edge = 1,
}

public enum swUserPreferenceToggle_e
{
    swInputDimValOnCreate = 10,
    swSTLBinaryFormat = 69,
    swExportStepIncludeAppearance = 512,
}

public enum swUserPreferenceIntegerValue_e
{
    swDxfVersion = 0,
    swSTLQuality = 78,
    swExportStlUnits = 79,
    swStepAP = 96,
    swIgesOutputAs = 120,
    swParasolidOutputVersionForSaveAs = 216,
}

public enum swLengthUnit_e
{
    swMM = 0,
    swCM = 1,
    swMETER = 2,
    swINCHES = 3,
    swFEET = 4,
}

public enum swSTLQuality_e
{
    swSTLQuality_Coarse = 0,
    swSTLQuality_Fine = 1,
    swSTLQuality_Custom = 2,
}

public enum swDxfFormat_e
{
    swDxfFormat_R12 = 0,
    swDxfFormat_R13 = 1,
    swDxfFormat_R14 = 2,
    swDxfFormat_R2000 = 3,
    swDxfFormat_R2004 = 4,
    swDxfFormat_R2007 = 5,
    swDxfFormat_R2010 = 6,
    swDxfFormat_R2013 = 7,
    swDxfFormat_R2018 = 8,
}

public enum swIGESRepresentation_e
{
    swIGESRepresentationTrimmed = 0,
    swIGESRepresentationCurves = 1,
    swIGESRepresentationTrimmedAndCurved = 2,
    swIGESRepresentationBREP = 3,
    swIGESRepresentationBounded = 4,
}

// Looked up by name (swParasolidOutputVersion_NN), so each version the stand-in accepts is declared.
public enum swParasolidOutputVersion_e
{
    swParasolidOutputVersion_Latest = 0,
    swParasolidOutputVersion_12 = 12,
    swParasolidOutputVersion_13 = 13,
    swParasolidOutputVersion_14 = 14,
    swParasolidOutputVersion_15 = 15,
    swParasolidOutputVersion_16 = 16,
    swParasolidOutputVersion_17 = 17,
    swParasolidOutputVersion_18 = 18,
    swParasolidOutputVersion_19 = 19,
    swParasolidOutputVersion_20 = 20,
    swParasolidOutputVersion_21 = 21,
    swParasolidOutputVersion_22 = 22,
    swParasolidOutputVersion_23 = 23,
    swParasolidOutputVersion_24 = 24,
    swParasolidOutputVersion_25 = 25,
    swParasolidOutputVersion_26 = 26,
    swParasolidOutputVersion_27 = 27,
    swParasolidOutputVersion_28 = 28,
    swParasolidOutputVersion_29 = 29,
    swParasolidOutputVersion_30 = 30,
    swParasolidOutputVersion_31 = 31,
    swParasolidOutputVersion_32 = 32,
    swParasolidOutputVersion_33 = 33,
    swParasolidOutputVersion_34 = 34,
    swParasolidOutputVersion_35 = 35,
    swParasolidOutputVersion_36 = 36,
}

public enum swCustomInfoType_e
{
    swCustomInfoNumber = 3,
    swCustomInfoDouble = 5,
    swCustomInfoYesOrNo = 11,
    swCustomInfoText = 30,
    swCustomInfoDate = 64,
}

public enum swCustomPropertyAddOption_e
{
    swCustomPropertyReplaceValue = 2,
}

public enum swCustomInfoSetResult_e
{
    swCustomInfoSetResult_NotPresent = 1,
}

public enum swCustomInfoAddResult_e
{
    swCustomInfoAddResult_AddedOrChanged = 0,
}
