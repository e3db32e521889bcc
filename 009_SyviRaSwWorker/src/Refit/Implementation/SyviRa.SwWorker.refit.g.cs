#pragma warning disable 1591

namespace Refit.Implementation
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::SyviRa.SwWorkerRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static partial class Generated
    {
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(global::Refit.Implementation.Generated))]
        public static void Initialize() {
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SyviRa.SwWorkerRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private partial class SyviRaSwWorkerServicesIEntitlementGateApi : global::SyviRa.SwWorker.Services.IEntitlementGateApi
        {
            private readonly global::Refit.IRequestBuilder requestBuilder;

            public SyviRaSwWorkerServicesIEntitlementGateApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            public global::System.Net.Http.HttpClient Client { get; }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Services.GateVerdict> GetGateAsync()
            {
                var arguments = global::System.Array.Empty<object>();
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("GetGateAsync", global::System.Array.Empty<global::System.Type>());
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Services.GateVerdict>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SyviRa.SwWorkerRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private partial class SyviRaSwWorkerServicesISyviRaApiClient : global::SyviRa.SwWorker.Services.ISyviRaApiClient
        {
            private readonly global::Refit.IRequestBuilder requestBuilder;

            public SyviRaSwWorkerServicesISyviRaApiClient(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            public global::System.Net.Http.HttpClient Client { get; }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Models.LoginResponse>> LoginAsync(global::SyviRa.SwWorker.Models.LoginRequest request)
            {
                var arguments = new object[] { request };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("LoginAsync", ______typeParameters);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Models.LoginResponse>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::SyviRa.SwWorker.Models.LoginRequest) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::System.Collections.Generic.List<global::SyviRa.SwWorker.Models.GenerationJob>>> GetPendingJobsAsync(int limit)
            {
                var arguments = new object[] { limit };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("GetPendingJobsAsync", ______typeParameters0);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::System.Collections.Generic.List<global::SyviRa.SwWorker.Models.GenerationJob>>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(int) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Models.GenerationJob>> StartJobAsync(global::System.Guid id)
            {
                var arguments = new object[] { id };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("StartJobAsync", ______typeParameters1);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Models.GenerationJob>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::System.Guid) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Models.GenerationJob>> CompleteJobAsync(global::System.Guid id, global::SyviRa.SwWorker.Services.JobCompletionRequest request)
            {
                var arguments = new object[] { id, request };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("CompleteJobAsync", ______typeParameters2);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Models.GenerationJob>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::SyviRa.SwWorker.Services.JobCompletionRequest) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Models.GenerationJob>> FailJobAsync(global::System.Guid id, global::SyviRa.SwWorker.Services.JobFailureRequest request)
            {
                var arguments = new object[] { id, request };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("FailJobAsync", ______typeParameters3);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Models.GenerationJob>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::System.Guid), typeof(global::SyviRa.SwWorker.Services.JobFailureRequest) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Services.ModelInstanceDetail>> GetModelInstanceAsync(global::System.Guid id)
            {
                var arguments = new object[] { id };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("GetModelInstanceAsync", ______typeParameters4);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Services.ModelInstanceDetail>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::System.Guid) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Services.CapturedMasterDto>> GetMasterModelAsync(global::System.Guid projectId, string documentType)
            {
                var arguments = new object[] { projectId, documentType };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("GetMasterModelAsync", ______typeParameters5);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Services.CapturedMasterDto>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(global::System.Guid), typeof(string) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::System.Collections.Generic.List<global::SyviRa.SwWorker.Services.DimensionInfoDto>>> GetDimensionsAsync(global::System.Guid projectId)
            {
                var arguments = new object[] { projectId };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("GetDimensionsAsync", ______typeParameters6);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::System.Collections.Generic.List<global::SyviRa.SwWorker.Services.DimensionInfoDto>>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(global::System.Guid) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Services.ProjectOutputSettingsDto>> GetProjectAsync(global::System.Guid projectId)
            {
                var arguments = new object[] { projectId };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("GetProjectAsync", ______typeParameters7);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<global::SyviRa.SwWorker.Services.ProjectOutputSettingsDto>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(global::System.Guid) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<int>> RecoverStuckJobsAsync(int timeoutMinutes)
            {
                var arguments = new object[] { timeoutMinutes };
                var resultFunc = requestBuilder.BuildRestResultFuncForMethod("RecoverStuckJobsAsync", ______typeParameters8);
                var result = (global::System.Threading.Tasks.Task<global::SyviRa.SwWorker.Models.ApiResponse<int>>)resultFunc(Client, arguments);
                return await result.ConfigureAwait(false);
            }

            private static readonly global::System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(int) };
        }
    }
}
namespace SyviRa.SwWorkerRefitInternalGenerated
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum | System.AttributeTargets.Constructor | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Interface | System.AttributeTargets.Delegate)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed partial class PreserveAttribute : global::System.Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
#pragma warning restore 1591
