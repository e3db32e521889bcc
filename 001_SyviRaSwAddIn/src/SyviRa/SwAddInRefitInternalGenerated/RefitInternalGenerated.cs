/*
 * Implements four HTTP client interfaces with classes that turn each interface call into a Refit
 * request. Every method puts its arguments into an object array and asks the shared
 * IRequestBuilder for a request function, identified by the method name and a fixed parameter-type
 * array. It then runs that function against the HttpClient and awaits the typed task that comes
 * back. Each class gets its HttpClient and IRequestBuilder once, in the constructor, so all calls
 * on one instance share them. The classes are private and nested in a static class, so Refit
 * reaches them through reflection rather than by name.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace SyviRa.SwAddInRefitInternalGenerated
{
    /// <summary>
    /// Marker attribute with no behavior of its own. It is sealed, internal and hidden from editor
    /// completion and coverage, and its usage list allows it on classes, structs, enums,
    /// constructors, methods, properties, fields, events, interfaces and delegates.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed internal class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Settable only as a named argument, for example [Preserve(AllMembers = true)]. It
        /// defaults to false, and every use in this document applies the attribute without
        /// arguments, so it stays false there.
        /// </summary>
        public bool AllMembers;
        /// <summary>
        /// Also a named-argument flag that defaults to false. None of the uses here set it.
        /// </summary>
        public bool Conditional;
    }
}
namespace Refit.Implementation
{
    /// <summary>
    /// Static holder for the implementation classes, so it has no instances of its own. Its
    /// Initialize method has an empty body, and its effect comes from two attributes.
    /// ModuleInitializer makes the runtime call it when the module loads. DynamicDependency tells
    /// the trimmer to keep every member of this class, including the private nested implementations
    /// that are reached only through reflection.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::SyviRa.SwAddInRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class Generated
    {
        /// <summary>
        /// Initializes all Refit types used in this assembly
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(global::Refit.Implementation.Generated))]
        public static void Initialize()
        {
        }
        
        
#pragma warning disable
        /// <summary>
        /// Implements ICapturesApi for seven kinds of captured records: models, dimensions,
        /// features, custom properties, drawings, replacement models and file formats. Each kind
        /// has a list, a create and a delete call, and every call is scoped by a project id. List
        /// calls return an ApiEnvelope wrapping a List, create calls return the envelope around the
        /// created item, and delete calls return a plain Task.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SyviRa.SwAddInRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class SyviRaSwAddInApiICapturesApi 
            : global::SyviRa.SwAddIn.Api.ICapturesApi
        {
            /// <summary>
            /// Parameter-type signature for GetModelsAsync, handed to Refit together with the
            /// method name so Refit can pick the matching interface method. These arrays are static
            /// and reused on every call, so changing their contents would alter every later lookup.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Signature for CreateModelAsync, where the middle entry is the body type. The entry
            /// order must match the interface parameter order, because the argument array is filled
            /// in that same order.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::SyviRa.SwAddIn.Api.CreateCapturedModelDto), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Several arrays below hold the same three types (Guid, Guid, CancellationToken), but
            /// each delete method keeps its own array. The method name passed alongside is what
            /// tells the lookups apart.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Uses Nullable&lt;Guid&gt; rather than Guid so it matches the optional model filter
            /// of GetDimensionsAsync. A plain Guid entry would describe a different signature that
            /// the interface does not declare.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Nullable<global::System.Guid>), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::SyviRa.SwAddIn.Api.CreateCapturedDimensionDto), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Nullable<global::System.Guid>), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::SyviRa.SwAddIn.Api.CreateCapturedFeatureDto), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Nullable<global::System.Guid>), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters9 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::SyviRa.SwAddIn.Api.CreateCapturedCustomPropertyDto), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters10 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters11 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Nullable<global::System.Guid>), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters12 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::SyviRa.SwAddIn.Api.CreateCapturedDrawingDto), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters13 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters14 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Signature for CreateReplacementModelAsync. As with every create call, the Guid comes
            /// first, then the body type, then the token.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters15 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::SyviRa.SwAddIn.Api.CreateCapturedReplacementModelDto), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters16 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters17 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Nullable<global::System.Guid>), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters18 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::SyviRa.SwAddIn.Api.CreateCapturedFileFormatDto), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters19 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Request builder shared by every method here. The constructor sets it once, and
            /// because it is readonly it is never replaced afterwards.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <summary>
            /// The HttpClient that carries every request from this instance. Refit resolves the
            /// interface's relative paths against this client's base address.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Stores both dependencies as given, with no null check. A null builder therefore
            /// surfaces as an exception on the first method call, not during construction.
            /// </summary>
            public SyviRaSwAddInApiICapturesApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }



            /// <summary>
            /// Lists the models of one project. Every method in these classes follows the same
            /// steps: box the arguments, fetch the request function, invoke it with Client, cast
            /// the returned object to the interface's task type, then await it.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedModelDto>>> GetModelsAsync(global::System.Guid projectId, global::System.Threading.CancellationToken ct)
            {
                // Boxes the Guid and token into object[]. Refit maps entries to parameters by
                // position, so this order must match ______typeParameters and the interface
                // declaration.
                var ______arguments = new object[] { projectId, ct };
                // Refit returns a Func<HttpClient, object[], object> built from the interface
                // method's attributes. The function is requested again on every call rather than
                // kept in a field.
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetModelsAsync", ______typeParameters);
                // Invoking the function produces the request task, typed only as object. The cast
                // must name exactly the interface's return type; otherwise it throws
                // InvalidCastException before anything is awaited.
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedModelDto>>>)______func(Client, ______arguments);
                // With ConfigureAwait(false), the continuation does not have to resume on the
                // caller's synchronization context. Request failures, including cancellation
                // through ct and Refit's ApiException for non-success status codes, are rethrown
                // at this await.
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Sends dto as the create payload for the given project. The server's copy of the new
            /// model comes back inside the envelope.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedModelDto>> CreateModelAsync(global::System.Guid projectId, global::SyviRa.SwAddIn.Api.CreateCapturedModelDto dto, global::System.Threading.CancellationToken ct)
            {
                // Places dto between the project id and the token, matching ______typeParameters0.
                // A null dto is boxed as a null reference and handed to Refit unchanged.
                var ______arguments = new object[] { projectId, dto, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateModelAsync", ______typeParameters0);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedModelDto>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Removes one model from a project. The result is a plain Task, so a successful delete
            /// carries no data and only failures can be observed.
            /// </summary>
            public async global::System.Threading.Tasks.Task DeleteModelAsync(global::System.Guid projectId, global::System.Guid modelId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, modelId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteModelAsync", ______typeParameters1);
                // Cast to the non-generic Task because the interface method returns no value.
                // Awaiting it still rethrows any failure from the request.
                var ______task = (global::System.Threading.Tasks.Task)______func(Client, ______arguments);
                await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Lists dimensions, optionally filtered by model. A null modelId boxes to a null
            /// reference, for example {projectId, null, ct}, and Refit decides how the missing
            /// value appears in the request.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedDimensionDto>>> GetDimensionsAsync(global::System.Guid projectId, global::System.Nullable<global::System.Guid> modelId, global::System.Threading.CancellationToken ct)
            {
                // The Guid? sits in the middle slot exactly as declared. Swapping it with
                // projectId would pair values with the wrong parameters without any error at this
                // point.
                var ______arguments = new object[] { projectId, modelId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDimensionsAsync", ______typeParameters2);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedDimensionDto>>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Creates a dimension under the project from dto, using ______typeParameters3. The
            /// returned envelope wraps the single created dimension rather than a list.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedDimensionDto>> CreateDimensionAsync(global::System.Guid projectId, global::SyviRa.SwAddIn.Api.CreateCapturedDimensionDto dto, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, dto, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateDimensionAsync", ______typeParameters3);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedDimensionDto>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Deletes one dimension. ______typeParameters4 has the same contents as the model
            /// delete's array; only the name "DeleteDimensionAsync" separates the two lookups.
            /// </summary>
            public async global::System.Threading.Tasks.Task DeleteDimensionAsync(global::System.Guid projectId, global::System.Guid dimensionId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, dimensionId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteDimensionAsync", ______typeParameters4);
                var ______task = (global::System.Threading.Tasks.Task)______func(Client, ______arguments);
                await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Lists features with the same optional model filter as dimensions. A non-null modelId
            /// such as a specific Guid is passed through as its boxed value.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedFeatureDto>>> GetFeaturesAsync(global::System.Guid projectId, global::System.Nullable<global::System.Guid> modelId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, modelId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetFeaturesAsync", ______typeParameters5);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedFeatureDto>>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Creates a feature from dto. The function is looked up under "CreateFeatureAsync"
            /// with ______typeParameters6.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedFeatureDto>> CreateFeatureAsync(global::System.Guid projectId, global::SyviRa.SwAddIn.Api.CreateCapturedFeatureDto dto, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, dto, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateFeatureAsync", ______typeParameters6);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedFeatureDto>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Deletes one feature identified by featureId within projectId. The awaited Task
            /// completes with no value on success.
            /// </summary>
            public async global::System.Threading.Tasks.Task DeleteFeatureAsync(global::System.Guid projectId, global::System.Guid featureId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, featureId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteFeatureAsync", ______typeParameters7);
                var ______task = (global::System.Threading.Tasks.Task)______func(Client, ______arguments);
                await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Lists custom properties with the optional model filter, returning them as a List
            /// inside the envelope.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedCustomPropertyDto>>> GetCustomPropertiesAsync(global::System.Guid projectId, global::System.Nullable<global::System.Guid> modelId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, modelId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetCustomPropertiesAsync", ______typeParameters8);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedCustomPropertyDto>>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Creates a custom property from dto and returns the created item in the envelope.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedCustomPropertyDto>> CreateCustomPropertyAsync(global::System.Guid projectId, global::SyviRa.SwAddIn.Api.CreateCapturedCustomPropertyDto dto, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, dto, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateCustomPropertyAsync", ______typeParameters9);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedCustomPropertyDto>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Deletes one custom property. As with the other deletes, a failure is the only
            /// outcome the caller can observe.
            /// </summary>
            public async global::System.Threading.Tasks.Task DeleteCustomPropertyAsync(global::System.Guid projectId, global::System.Guid propertyId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, propertyId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteCustomPropertyAsync", ______typeParameters10);
                var ______task = (global::System.Threading.Tasks.Task)______func(Client, ______arguments);
                await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Lists drawings, optionally limited to one model through the nullable modelId.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedDrawingDto>>> GetDrawingsAsync(global::System.Guid projectId, global::System.Nullable<global::System.Guid> modelId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, modelId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDrawingsAsync", ______typeParameters11);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedDrawingDto>>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Creates a drawing record from dto using ______typeParameters12.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedDrawingDto>> CreateDrawingAsync(global::System.Guid projectId, global::SyviRa.SwAddIn.Api.CreateCapturedDrawingDto dto, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, dto, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateDrawingAsync", ______typeParameters12);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedDrawingDto>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Deletes one drawing identified by drawingId within projectId.
            /// </summary>
            public async global::System.Threading.Tasks.Task DeleteDrawingAsync(global::System.Guid projectId, global::System.Guid drawingId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, drawingId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteDrawingAsync", ______typeParameters13);
                var ______task = (global::System.Threading.Tasks.Task)______func(Client, ______arguments);
                await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Like GetModelsAsync, and unlike the other list calls, this takes no model filter.
            /// Its two-entry argument array therefore matches the two-entry ______typeParameters14.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedReplacementModelDto>>> GetReplacementModelsAsync(global::System.Guid projectId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetReplacementModelsAsync", ______typeParameters14);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedReplacementModelDto>>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Creates a replacement-model record from dto and returns it inside the envelope.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedReplacementModelDto>> CreateReplacementModelAsync(global::System.Guid projectId, global::SyviRa.SwAddIn.Api.CreateCapturedReplacementModelDto dto, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, dto, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateReplacementModelAsync", ______typeParameters15);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedReplacementModelDto>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Deletes one replacement-model record, identified by replacementId.
            /// </summary>
            public async global::System.Threading.Tasks.Task DeleteReplacementModelAsync(global::System.Guid projectId, global::System.Guid replacementId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, replacementId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteReplacementModelAsync", ______typeParameters16);
                var ______task = (global::System.Threading.Tasks.Task)______func(Client, ______arguments);
                await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Lists file formats with the optional model filter, using ______typeParameters17.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedFileFormatDto>>> GetFileFormatsAsync(global::System.Guid projectId, global::System.Nullable<global::System.Guid> modelId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, modelId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetFileFormatsAsync", ______typeParameters17);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.CapturedFileFormatDto>>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Creates a file-format record from dto. The lookup uses ______typeParameters18, whose
            /// middle type is CreateCapturedFileFormatDto.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedFileFormatDto>> CreateFileFormatAsync(global::System.Guid projectId, global::SyviRa.SwAddIn.Api.CreateCapturedFileFormatDto dto, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, dto, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateFileFormatAsync", ______typeParameters18);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.CapturedFileFormatDto>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Deletes one file-format record. This is the last of the seven record kinds, each of
            /// which has exactly one list, one create and one delete call here.
            /// </summary>
            public async global::System.Threading.Tasks.Task DeleteFileFormatAsync(global::System.Guid projectId, global::System.Guid formatId, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { projectId, formatId, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteFileFormatAsync", ______typeParameters19);
                var ______task = (global::System.Threading.Tasks.Task)______func(Client, ______arguments);
                await ______task.ConfigureAwait(false);
            }

        }
        
        
#pragma warning disable
        /// <summary>
        /// Implements IAuthApi, whose single login call follows the same build, invoke and await
        /// steps as the capture client.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SyviRa.SwAddInRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class SyviRaSwAddInApiIAuthApi 
            : global::SyviRa.SwAddIn.Api.IAuthApi
        {
            /// <summary>
            /// The only signature in this class, since the interface has one method. It holds
            /// LoginRequest followed by the token.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::SyviRa.SwAddIn.Api.LoginRequest), typeof(global::System.Threading.CancellationToken) };
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <summary>
            /// Client for login requests. It is fixed at construction like the other classes'
            /// clients, and any headers it carries come from whoever configured it.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }
            public SyviRaSwAddInApiIAuthApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }



            /// <summary>
            /// Hands req to Refit as the request argument and returns the LoginResponse wrapped in
            /// the envelope. A failed login or a cancellation is rethrown at the await.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.LoginResponse>> LoginAsync(global::SyviRa.SwAddIn.Api.LoginRequest req, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { req, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("LoginAsync", ______typeParameters);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.LoginResponse>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

        }
        
        
#pragma warning disable
        /// <summary>
        /// Implements IProjectsApi with three calls: a paged listing, a lookup by id and a create
        /// call.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SyviRa.SwAddInRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class SyviRaSwAddInApiIProjectsApi 
            : global::SyviRa.SwAddIn.Api.IProjectsApi
        {
            /// <summary>
            /// Two int entries come first for the paging arguments. The boxed ints must stay in
            /// pageNumber, pageSize order to line up with this array.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(int), typeof(int), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Signature for GetProjectByIdAsync: one Guid id plus the token.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::SyviRa.SwAddIn.Api.CreateProjectRequestDto), typeof(global::System.Threading.CancellationToken) };
            readonly global::Refit.IRequestBuilder requestBuilder;

            public global::System.Net.Http.HttpClient Client { get; }
            public SyviRaSwAddInApiIProjectsApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }



            /// <summary>
            /// Returns one page wrapped in PagedResult. With pageNumber 2 and pageSize 25, the
            /// argument array becomes {2, 25, ct}. No range check happens here, so zero or negative
            /// values reach Refit unchanged.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.PagedResult<global::SyviRa.SwAddIn.Api.ProjectListItemDto>>> GetProjectsAsync(int pageNumber, int pageSize, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { pageNumber, pageSize, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetProjectsAsync", ______typeParameters);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.PagedResult<global::SyviRa.SwAddIn.Api.ProjectListItemDto>>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Fetches one project by id, returning the detail form (ProjectDetailDto) rather than
            /// the list-item form.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.ProjectDetailDto>> GetProjectByIdAsync(global::System.Guid id, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { id, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetProjectByIdAsync", ______typeParameters0);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.ProjectDetailDto>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

            /// <summary>
            /// Returns a ProjectListItemDto, not the ProjectDetailDto that GetProjectByIdAsync
            /// returns, so the created project comes back in its list form.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.ProjectListItemDto>> CreateProjectAsync(global::SyviRa.SwAddIn.Api.CreateProjectRequestDto dto, global::System.Threading.CancellationToken ct)
            {
                // Only two entries are needed here because creation is not scoped by an id: the
                // dto, then the token.
                var ______arguments = new object[] { dto, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateProjectAsync", ______typeParameters1);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::SyviRa.SwAddIn.Api.ProjectListItemDto>>)______func(Client, ______arguments);
                return await ______task.ConfigureAwait(false);
            }

        }
        
        
#pragma warning disable
        /// <summary>
        /// Implements IGroupsApi with one parameterless listing call, apart from the cancellation
        /// token.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SyviRa.SwAddInRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class SyviRaSwAddInApiIGroupsApi 
            : global::SyviRa.SwAddIn.Api.IGroupsApi
        {
            /// <summary>
            /// A single-entry signature, because the token is the only parameter.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
            readonly global::Refit.IRequestBuilder requestBuilder;

            public global::System.Net.Http.HttpClient Client { get; }
            public SyviRaSwAddInApiIGroupsApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }



            /// <summary>
            /// Lists all groups visible to the client. The result is a List inside the envelope,
            /// without the paging wrapper the project listing uses.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.GroupListItemDto>>> GetGroupsAsync(global::System.Threading.CancellationToken ct)
            {
                // The argument array holds only ct. Refit recognises a CancellationToken parameter
                // and uses it to cancel the send rather than treating it as request data.
                var ______arguments = new object[] { ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetGroupsAsync", ______typeParameters);
                var ______task = (global::System.Threading.Tasks.Task<global::SyviRa.SwAddIn.Api.ApiEnvelope<global::System.Collections.Generic.List<global::SyviRa.SwAddIn.Api.GroupListItemDto>>>)______func(Client, ______arguments);
                // Awaited with ConfigureAwait(false) like every other call, so cancellation or
                // request failure surfaces here to the caller.
                return await ______task.ConfigureAwait(false);
            }

        }
    }
}
