using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;

namespace LordaLin.Imms.Client;

/// <summary>
/// Client for Imms.
/// </summary>
/// <remarks>Thread-safe.</remarks>
public sealed class ImmsClient : IDisposable
{
    /// <summary>
    /// Schema version supported by this client.
    /// </summary>
    public static readonly string SchemaVersion = "3.5.54-0-rc13-15-gda5202d";

    /// <summary>
    /// Schema revision supported by this client.
    /// </summary>
    public static readonly string SchemaRevision = "da5202d0baae4d8cb87982c8b607e15d2506fba4";

    /// <summary>
    /// One resource instance per type per client. GetOrAdd may call NewResource more than once
    /// under contention, but only one result is stored and returned to every caller.
    /// </summary>
    private readonly ConcurrentDictionary<Type, RestResource> resources;

    private IImmsClientFactory clientFactory;
    public HttpMessageHandler HttpHandler { get; private set; }

    /// <summary>
    /// Server's URI.
    /// </summary>
    public Uri BaseUri { get; }

    /// <summary>
    /// Cookies.
    /// </summary>
    public CookieContainer Cookies
    {
        get
        {
            // This checks the handler passed in settings, not the wrapped chain. Any other handler
            // type yields null even if it keeps cookies.
            if (HttpHandler is HttpClientHandler handler)
                return handler.CookieContainer;
            else
                return null;
        }
    }

    /// <summary>
    /// Main HTTP client.
    /// </summary>
    internal HttpClient HttpClient { get; }

    /// <summary>
    /// Data transfer object serializer.
    /// </summary>
    internal ImmsDtoSerializer DtoSerializer { get; }

    /// <summary>
    /// HTTP request execution policy.
    /// </summary>
    internal HttpRequestExecutionPolicy HttpRequestExecutionPolicy { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="baseUri">Server's base URI.</param>
    /// <exception cref="ArgumentNullException"><paramref name="baseUri"/> is not specified.</exception>
    public ImmsClient(Uri baseUri)
        : this(new ImmsClientSettings(baseUri, null))
    {
    }

    /// <summary>
    /// Private constructor.
    /// </summary>
    /// <param name="settings">Settings. Must not be null.</param>
    private ImmsClient(ImmsClientSettings settings)
    {
        // The public constructor builds its own settings, so this check only matters for callers
        // of Create.
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));

        // ClientFactory is null for clients built outside a factory; Dispose relies on that to
        // skip the pool release.
        this.clientFactory = settings.ClientFactory;
        // The raw handler is kept separately so that Cookies can inspect it without unwrapping the
        // logging or limiter handlers.
        this.HttpHandler = settings.HttpMessageHandler;
        this.resources = new ConcurrentDictionary<Type, RestResource>();
        this.BaseUri = settings.BaseUri;

        // Handlers wrap inside-out, so the limiter is outermost and runs first, then the pipeline
        // transform, then logging, then the supplied handler. Logging therefore records only
        // requests the limiter has already let through.
        HttpMessageHandler httpMessageHandler = HttpHandler;

        // if some logging is expected, add a logging handler
        if (settings.LogLevel != HttpLogLevel.None)
            httpMessageHandler = new HttpLoggingHandler(httpMessageHandler, settings.Log, settings.LogLevel);

        // if pipeline transformer was defined, apply it
        if (settings.HttpPipeline != null)
            httpMessageHandler = settings.HttpPipeline(httpMessageHandler);

        // if the number of concurrent requests is capped, add a limiter
        if (settings.MaxConcurrentRequests.HasValue)
            httpMessageHandler = new ConcurrentHttpRequestLimiter(httpMessageHandler, settings.MaxConcurrentRequests.Value);

        // initialize http client
        HttpClient = new HttpClient(httpMessageHandler);
        // The timeout covers the whole send through the handler chain, so time spent waiting in
        // the concurrency limiter counts against it.
        HttpClient.Timeout = settings.RequestTimeout;
        // A null serializer or policy in settings falls back to the shared defaults, so neither
        // property is ever null afterwards.
        DtoSerializer = settings.DtoSerializer ?? ImmsDtoSerializer.Default;
        HttpRequestExecutionPolicy = settings.HttpRequestExecutionPolicy ?? LordaLin.Imms.Client.HttpRequestExecutionPolicy.Default;

        HttpRequestHeaders requestHeaders = HttpClient.DefaultRequestHeaders;

        // sensible defaults for any client
        if (!string.IsNullOrWhiteSpace(settings.UserAgent))
            requestHeaders.UserAgent.TryParseAdd(settings.UserAgent);

        // TryParseAdd silently drops a value it cannot parse instead of throwing; the same applies
        // to the user agent above.
        requestHeaders.Accept.TryParseAdd("*/*");
        // This header only advertises the encodings. Whether responses are decompressed depends on
        // the handler supplied in settings.
        requestHeaders.AcceptEncoding.TryParseAdd("gzip, deflate");

        // Sent on every request so that intermediaries do not serve a cached copy; a max-age of
        // zero marks any stored response as stale at once.
        requestHeaders.CacheControl = new CacheControlHeaderValue()
        {
            NoCache = true,
            MaxAge = TimeSpan.Zero,
        };

        // protocol versioning
        requestHeaders.Add("X-IMMS-Schema-Version", SchemaVersion);
        // Default headers go with every request; the server can compare these fixed values with
        // its own schema.
        requestHeaders.Add("X-IMMS-Schema-Revision", SchemaRevision);
    }

    /// <summary>
    /// Release underlying network resources.
    /// </summary>
    public void Dispose()
    {
        // The field is cleared before the pool release so that a second Dispose call skips the
        // release and only disposes the HttpClient again.
        var oldClientFactory = this.clientFactory;
        if (oldClientFactory != null)
        {
            this.clientFactory = null;

            // if this was a client factory client, release it to the pool
            oldClientFactory.ClientPool.ReleaseClient(this);
        }

        // discard the underlying client
        HttpClient.Dispose();
    }

    /// <summary>
    /// Given a type identifier, get the appropriate resource type.
    /// </summary>
    /// <param name="type">Resource type.</param>
    /// <returns></returns>
    public RestResource GetResource(Type type)
    {
        // A null type would otherwise fail inside the type check below with a less specific
        // exception.
        if (type == null)
            throw new ArgumentNullException(nameof(type));

        // A subtype check only; it does not prove that NewResource can build the type.
        if (!typeof(RestResource).IsAssignableFrom(type))
            throw new ArgumentException(nameof(type));

        // Every type that passes the checks above must also be listed in NewResource. Otherwise
        // the first lookup throws NotImplementedException, and nothing is cached for that type.
        return resources.GetOrAdd(type, NewResource);
    }

    /// <summary>
    /// Given a resource type, get the appropriate resource.
    /// </summary>
    /// <typeparam name="T">Resource type.</typeparam>
    /// <returns></returns>
    public T Get<T>() where T : RestResource => (T)GetResource(typeof(T));

    /// <summary>
    /// Factory method.
    /// </summary>
    /// <param name="settings">Settings.</param>
    /// <returns></returns>
    public static ImmsClient Create(ImmsClientSettings settings) => new ImmsClient(settings);

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ActivityCategoryResource ActivityCategory => Get<ActivityCategoryResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ActivityPublicResource ActivityPublic => Get<ActivityPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ActivityResource Activity => Get<ActivityResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetAttributeResource AssetAttribute => Get<AssetAttributeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetCategoryResource AssetCategory => Get<AssetCategoryResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetConditionCodeResource AssetConditionCode => Get<AssetConditionCodeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetModelPublicResource AssetModelPublic => Get<AssetModelPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetModelResource AssetModel => Get<AssetModelResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetPublicResource AssetPublic => Get<AssetPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetResource Asset => Get<AssetResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetStateMachineResource AssetStateMachine => Get<AssetStateMachineResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetStateResource AssetState => Get<AssetStateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetTypeAttributeResource AssetTypeAttribute => Get<AssetTypeAttributeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetTypeAttributeStateBehaviorResource AssetTypeAttributeStateBehavior => Get<AssetTypeAttributeStateBehaviorResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AssetTypeResource AssetType => Get<AssetTypeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AttributeGroupResource AttributeGroup => Get<AttributeGroupResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AuthenticationProviderResource AuthenticationProvider => Get<AuthenticationProviderResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public AuthenticationResource Authentication => Get<AuthenticationResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ContractPublicResource ContractPublic => Get<ContractPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ContractResource Contract => Get<ContractResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeploymentHistoryPublicResource DeploymentHistoryPublic => Get<DeploymentHistoryPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceAttributeResource DeviceAttribute => Get<DeviceAttributeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceBasedTaskPublicResource DeviceBasedTaskPublic => Get<DeviceBasedTaskPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceLinkResource DeviceLink => Get<DeviceLinkResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceLinkTypeResource DeviceLinkType => Get<DeviceLinkTypeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DevicePublicResource DevicePublic => Get<DevicePublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceResource Device => Get<DeviceResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceStateMachineResource DeviceStateMachine => Get<DeviceStateMachineResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceStateResource DeviceState => Get<DeviceStateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceTaskResource DeviceTask => Get<DeviceTaskResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceTaskSetTemplateResource DeviceTaskSetTemplate => Get<DeviceTaskSetTemplateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceTaskTemplateResource DeviceTaskTemplate => Get<DeviceTaskTemplateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceTypeAttributeResource DeviceTypeAttribute => Get<DeviceTypeAttributeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceTypeAttributeStateBehaviorResource DeviceTypeAttributeStateBehavior => Get<DeviceTypeAttributeStateBehaviorResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceTypeResource DeviceType => Get<DeviceTypeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DeviceUpdateResource DeviceUpdate => Get<DeviceUpdateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DisposalConditionCodeResource DisposalConditionCode => Get<DisposalConditionCodeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DrawingPublicResource DrawingPublic => Get<DrawingPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DrawingResource Drawing => Get<DrawingResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DrawingSetPublicResource DrawingSetPublic => Get<DrawingSetPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public DrawingSetResource DrawingSet => Get<DrawingSetResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public FileUploadPublicResource FileUploadPublic => Get<FileUploadPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public FileUploadResource FileUpload => Get<FileUploadResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ImmsEntityUpdateResource ImmsEntityUpdate => Get<ImmsEntityUpdateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public InstanceSettingResource InstanceSetting => Get<InstanceSettingResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public InvoiceResource Invoice => Get<InvoiceResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public InvoiceStateResource InvoiceState => Get<InvoiceStateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public JobNumberResource JobNumber => Get<JobNumberResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public LaborCategoryResource LaborCategory => Get<LaborCategoryResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public LocationAttributeResource LocationAttribute => Get<LocationAttributeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public LocationPublicResource LocationPublic => Get<LocationPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public LocationResource Location => Get<LocationResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public LocationTypeAttributeResource LocationTypeAttribute => Get<LocationTypeAttributeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public LocationTypeResource LocationType => Get<LocationTypeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public LogResource Log => Get<LogResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public OrganizationPublicResource OrganizationPublic => Get<OrganizationPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public OrganizationResource Organization => Get<OrganizationResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public PingResource Ping => Get<PingResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public PMRuleResource PMRule => Get<PMRuleResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public PMTaskResource PMTask => Get<PMTaskResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public PrintoutTemplateResource PrintoutTemplate => Get<PrintoutTemplateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public PriorityResource Priority => Get<PriorityResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ProblemCauseResource ProblemCause => Get<ProblemCauseResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ProductionCellResource ProductionCell => Get<ProductionCellResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ReportingPublicResource ReportingPublic => Get<ReportingPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public ResolutionResource Resolution => Get<ResolutionResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRAttributeResource SRAttribute => Get<SRAttributeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRCategoryAttributeResource SRCategoryAttribute => Get<SRCategoryAttributeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRCategoryDeviceTypeResource SRCategoryDeviceType => Get<SRCategoryDeviceTypeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRCategoryResource SRCategory => Get<SRCategoryResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRCategoryStateFieldBehaviorResource SRCategoryStateFieldBehavior => Get<SRCategoryStateFieldBehaviorResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRFormTaskResource SRFormTask => Get<SRFormTaskResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRFormTaskSetTemplateResource SRFormTaskSetTemplate => Get<SRFormTaskSetTemplateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRFormTaskTemplateResource SRFormTaskTemplate => Get<SRFormTaskTemplateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRPublicResource SRPublic => Get<SRPublicResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRResource SR => Get<SRResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRStateMachineResource SRStateMachine => Get<SRStateMachineResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRStateResource SRState => Get<SRStateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRTaskRuleResource SRTaskRule => Get<SRTaskRuleResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SRUpdateResource SRUpdate => Get<SRUpdateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public StaticDataResource StaticData => Get<StaticDataResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SupplyConditionCodeResource SupplyConditionCode => Get<SupplyConditionCodeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public SymptomResource Symptom => Get<SymptomResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public TaskResource Task => Get<TaskResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public TaskStatusReasonResource TaskStatusReason => Get<TaskStatusReasonResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public UserResource User => Get<UserResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WorkFormAttributeResource WorkFormAttribute => Get<WorkFormAttributeResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WorkFormDataResource WorkFormData => Get<WorkFormDataResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WorkFormResource WorkForm => Get<WorkFormResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WorkFormRevisionResource WorkFormRevision => Get<WorkFormRevisionResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WorkFormSectionResource WorkFormSection => Get<WorkFormSectionResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WTFormTaskResource WTFormTask => Get<WTFormTaskResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WTFormTaskSetTemplateResource WTFormTaskSetTemplate => Get<WTFormTaskSetTemplateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WTFormTaskTemplateResource WTFormTaskTemplate => Get<WTFormTaskTemplateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WTResource WT => Get<WTResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WTStateMachineResource WTStateMachine => Get<WTStateMachineResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WTStateResource WTState => Get<WTStateResource>();

    /// <summary>
    /// Resource accessor.
    /// </summary>
    public WTUpdateResource WTUpdate => Get<WTUpdateResource>();

    /// <summary>
    /// Resource factory.
    /// </summary>
    private RestResource NewResource(Type type)
    {
        // This is reached only through GetOrAdd, at most once per stored type. The order of the
        // checks does not matter because each test is an exact type match, not assignability.
        if (type == typeof(ActivityCategoryResource)) return new ActivityCategoryResource(this);
        if (type == typeof(ActivityPublicResource)) return new ActivityPublicResource(this);
        if (type == typeof(ActivityResource)) return new ActivityResource(this);
        if (type == typeof(AssetAttributeResource)) return new AssetAttributeResource(this);
        if (type == typeof(AssetCategoryResource)) return new AssetCategoryResource(this);
        if (type == typeof(AssetConditionCodeResource)) return new AssetConditionCodeResource(this);
        if (type == typeof(AssetModelPublicResource)) return new AssetModelPublicResource(this);
        if (type == typeof(AssetModelResource)) return new AssetModelResource(this);
        if (type == typeof(AssetPublicResource)) return new AssetPublicResource(this);
        if (type == typeof(AssetResource)) return new AssetResource(this);
        if (type == typeof(AssetStateMachineResource)) return new AssetStateMachineResource(this);
        if (type == typeof(AssetStateResource)) return new AssetStateResource(this);
        if (type == typeof(AssetTypeAttributeResource)) return new AssetTypeAttributeResource(this);
        if (type == typeof(AssetTypeAttributeStateBehaviorResource)) return new AssetTypeAttributeStateBehaviorResource(this);
        if (type == typeof(AssetTypeResource)) return new AssetTypeResource(this);
        if (type == typeof(AttributeGroupResource)) return new AttributeGroupResource(this);
        if (type == typeof(AuthenticationProviderResource)) return new AuthenticationProviderResource(this);
        if (type == typeof(AuthenticationResource)) return new AuthenticationResource(this);
        if (type == typeof(ContractPublicResource)) return new ContractPublicResource(this);
        if (type == typeof(ContractResource)) return new ContractResource(this);
        if (type == typeof(DeploymentHistoryPublicResource)) return new DeploymentHistoryPublicResource(this);
        if (type == typeof(DeviceAttributeResource)) return new DeviceAttributeResource(this);
        if (type == typeof(DeviceBasedTaskPublicResource)) return new DeviceBasedTaskPublicResource(this);
        if (type == typeof(DeviceLinkResource)) return new DeviceLinkResource(this);
        if (type == typeof(DeviceLinkTypeResource)) return new DeviceLinkTypeResource(this);
        if (type == typeof(DevicePublicResource)) return new DevicePublicResource(this);
        if (type == typeof(DeviceResource)) return new DeviceResource(this);
        if (type == typeof(DeviceStateMachineResource)) return new DeviceStateMachineResource(this);
        if (type == typeof(DeviceStateResource)) return new DeviceStateResource(this);
        if (type == typeof(DeviceTaskResource)) return new DeviceTaskResource(this);
        if (type == typeof(DeviceTaskSetTemplateResource)) return new DeviceTaskSetTemplateResource(this);
        if (type == typeof(DeviceTaskTemplateResource)) return new DeviceTaskTemplateResource(this);
        if (type == typeof(DeviceTypeAttributeResource)) return new DeviceTypeAttributeResource(this);
        if (type == typeof(DeviceTypeAttributeStateBehaviorResource)) return new DeviceTypeAttributeStateBehaviorResource(this);
        if (type == typeof(DeviceTypeResource)) return new DeviceTypeResource(this);
        if (type == typeof(DeviceUpdateResource)) return new DeviceUpdateResource(this);
        if (type == typeof(DisposalConditionCodeResource)) return new DisposalConditionCodeResource(this);
        if (type == typeof(DrawingPublicResource)) return new DrawingPublicResource(this);
        if (type == typeof(DrawingResource)) return new DrawingResource(this);
        if (type == typeof(DrawingSetPublicResource)) return new DrawingSetPublicResource(this);
        if (type == typeof(DrawingSetResource)) return new DrawingSetResource(this);
        if (type == typeof(FileUploadPublicResource)) return new FileUploadPublicResource(this);
        if (type == typeof(FileUploadResource)) return new FileUploadResource(this);
        if (type == typeof(ImmsEntityUpdateResource)) return new ImmsEntityUpdateResource(this);
        if (type == typeof(InstanceSettingResource)) return new InstanceSettingResource(this);
        if (type == typeof(InvoiceResource)) return new InvoiceResource(this);
        if (type == typeof(InvoiceStateResource)) return new InvoiceStateResource(this);
        if (type == typeof(JobNumberResource)) return new JobNumberResource(this);
        if (type == typeof(LaborCategoryResource)) return new LaborCategoryResource(this);
        if (type == typeof(LocationAttributeResource)) return new LocationAttributeResource(this);
        if (type == typeof(LocationPublicResource)) return new LocationPublicResource(this);
        if (type == typeof(LocationResource)) return new LocationResource(this);
        if (type == typeof(LocationTypeAttributeResource)) return new LocationTypeAttributeResource(this);
        if (type == typeof(LocationTypeResource)) return new LocationTypeResource(this);
        if (type == typeof(LogResource)) return new LogResource(this);
        if (type == typeof(OrganizationPublicResource)) return new OrganizationPublicResource(this);
        if (type == typeof(OrganizationResource)) return new OrganizationResource(this);
        if (type == typeof(PingResource)) return new PingResource(this);
        if (type == typeof(PMRuleResource)) return new PMRuleResource(this);
        if (type == typeof(PMTaskResource)) return new PMTaskResource(this);
        if (type == typeof(PrintoutTemplateResource)) return new PrintoutTemplateResource(this);
        if (type == typeof(PriorityResource)) return new PriorityResource(this);
        if (type == typeof(ProblemCauseResource)) return new ProblemCauseResource(this);
        if (type == typeof(ProductionCellResource)) return new ProductionCellResource(this);
        if (type == typeof(ReportingPublicResource)) return new ReportingPublicResource(this);
        if (type == typeof(ResolutionResource)) return new ResolutionResource(this);
        if (type == typeof(SRAttributeResource)) return new SRAttributeResource(this);
        if (type == typeof(SRCategoryAttributeResource)) return new SRCategoryAttributeResource(this);
        if (type == typeof(SRCategoryDeviceTypeResource)) return new SRCategoryDeviceTypeResource(this);
        if (type == typeof(SRCategoryResource)) return new SRCategoryResource(this);
        if (type == typeof(SRCategoryStateFieldBehaviorResource)) return new SRCategoryStateFieldBehaviorResource(this);
        if (type == typeof(SRFormTaskResource)) return new SRFormTaskResource(this);
        if (type == typeof(SRFormTaskSetTemplateResource)) return new SRFormTaskSetTemplateResource(this);
        if (type == typeof(SRFormTaskTemplateResource)) return new SRFormTaskTemplateResource(this);
        if (type == typeof(SRPublicResource)) return new SRPublicResource(this);
        if (type == typeof(SRResource)) return new SRResource(this);
        if (type == typeof(SRStateMachineResource)) return new SRStateMachineResource(this);
        if (type == typeof(SRStateResource)) return new SRStateResource(this);
        if (type == typeof(SRTaskRuleResource)) return new SRTaskRuleResource(this);
        if (type == typeof(SRUpdateResource)) return new SRUpdateResource(this);
        if (type == typeof(StaticDataResource)) return new StaticDataResource(this);
        if (type == typeof(SupplyConditionCodeResource)) return new SupplyConditionCodeResource(this);
        if (type == typeof(SymptomResource)) return new SymptomResource(this);
        if (type == typeof(TaskResource)) return new TaskResource(this);
        if (type == typeof(TaskStatusReasonResource)) return new TaskStatusReasonResource(this);
        if (type == typeof(UserResource)) return new UserResource(this);
        if (type == typeof(WorkFormAttributeResource)) return new WorkFormAttributeResource(this);
        if (type == typeof(WorkFormDataResource)) return new WorkFormDataResource(this);
        if (type == typeof(WorkFormResource)) return new WorkFormResource(this);
        if (type == typeof(WorkFormRevisionResource)) return new WorkFormRevisionResource(this);
        if (type == typeof(WorkFormSectionResource)) return new WorkFormSectionResource(this);
        if (type == typeof(WTFormTaskResource)) return new WTFormTaskResource(this);
        if (type == typeof(WTFormTaskSetTemplateResource)) return new WTFormTaskSetTemplateResource(this);
        if (type == typeof(WTFormTaskTemplateResource)) return new WTFormTaskTemplateResource(this);
        if (type == typeof(WTResource)) return new WTResource(this);
        if (type == typeof(WTStateMachineResource)) return new WTStateMachineResource(this);
        if (type == typeof(WTStateResource)) return new WTStateResource(this);
        if (type == typeof(WTUpdateResource)) return new WTUpdateResource(this);
        // Any RestResource subtype missing from the list above ends up here, including subclasses
        // of listed types.
        throw new NotImplementedException(type.ToString());
    }
}
