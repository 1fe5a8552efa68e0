using System;
using System.Collections.Generic;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{

    /// <summary>
    /// Adds nothing to EntityState_DTO except its own fixed class code. That code is written into
    /// every serialised instance under classCode.
    /// </summary>
    public class DeviceState_DTO : EntityState_DTO
    {
        /// <summary>
        /// Fixed per type. Each DTO subclass below overrides ClassCode with a different literal, so
        /// changing or copying one changes what the service receives for that type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2a677c19202143de13227069d7275bd5";
    }
    /// <summary>
    /// Ties a parent Life Cycle to a child Life Cycle and child State. State is the context state
    /// the parent Device must be in. Both Life Cycle properties point back to
    /// DeviceStateMachine_DTO, which also lists these dependencies. A fully populated graph is
    /// therefore cyclic.
    /// </summary>
    public class DeviceStateDependency_DTO : EntityWithId_DTO
    {

        /* The Child Life Cycle attached to the Device State Dependency */
        [JsonPropertyName("childLifeCycle")]
        public DeviceStateMachine_DTO ChildLifeCycle { get; set; }

        /* The Child State attached to the Device State Dependency */
        [JsonPropertyName("childState")]
        public DeviceState_DTO ChildState { get; set; }

        /* The Parent Life Cycle attached to the Device State Dependency */
        [JsonPropertyName("parentLifeCycle")]
        public DeviceStateMachine_DTO ParentLifeCycle { get; set; }

        /* A Context State attached to a Device State Dependency. This specifies the Parent Device
           must be in for this dependency to apply. */
        [JsonPropertyName("state")]
        public DeviceState_DTO State { get; set; }

        /* The Type of the Device State Dependency */
        [JsonPropertyName("type")]
        public DeviceStateDependencyType? Type { get; set; }

        /// <summary>
        /// Fixed class code for this type. It is serialised with every instance, so it must not be
        /// shared with or copied from another DTO.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "247feb856bb906cf4d6028887441935e";
    }

    /// <summary>
    /// Pairs one State with one Life Cycle. DeviceStateMachine_DTO.Links holds these to say which
    /// states of that Life Cycle Device Types may use.
    /// </summary>
    public class DeviceStateDeviceStateMachineLink_DTO : EntityWithId_DTO
    {

        /* When set to True the current state of the device will be used to generate the Work
           Progress Report. When set to False the Work Progress Report Values defined in the
           States will be used. */
        [JsonPropertyName("includeWorkProgressReport")]
        public bool IncludeWorkProgressReport { get; set; }


        /// <summary>
        /// Usually refers back to the Life Cycle whose Links collection holds this link.
        /// Serialising both sides fully loops.
        /// </summary>
        [JsonPropertyName("lifeCycle")]
        public DeviceStateMachine_DTO LifeCycle { get; set; }

        /// <summary>
        /// The State this link makes available on the Life Cycle above.
        /// </summary>
        [JsonPropertyName("state")]
        public DeviceState_DTO State { get; set; }

        /// <summary>
        /// Fixed class code serialised with every instance of this type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "93a302e51fcabcd892277345f74188b1";
    }

    /// <summary>
    /// Life Cycle for Devices. It refers to dependencies, links and Device Types, and those refer
    /// back to it. With default System.Text.Json options, a reference cycle throws once the maximum
    /// depth is passed. Populate only one direction, or configure a ReferenceHandler, before
    /// serialising a loaded graph.
    /// </summary>
    public class DeviceStateMachine_DTO : EntityStateMachine_DTO
    {

        /* The Device State Dependencies attached to this Life Cycle */
        [JsonPropertyName("childDeviceStateDependencies")]
        public ICollection<DeviceStateDependency_DTO> ChildDeviceStateDependencies { get; set; }

        /// <summary>
        /// Defaults to false when not set. The dependencies in the two collections are then sent,
        /// but this flag does not ask for them to be enforced.
        /// </summary>
        [JsonPropertyName("enforceStateDependency")]
        public bool EnforceStateDependency { get; set; }

        /* The Life Cycles Device State Machine Links. These specify which states of this Life
           Cycle can be attached to Device Types using this Life Cycle */
        [JsonPropertyName("links")]
        public ICollection<DeviceStateDeviceStateMachineLink_DTO> Links { get; set; }

        /* The Device State Dependencies attached to this Life Cycle */
        [JsonPropertyName("parentDeviceStateDependencies")]
        public ICollection<DeviceStateDependency_DTO> ParentDeviceStateDependencies { get; set; }


        /* The Device Types associated with the Life Cycle */
        [JsonPropertyName("types")]
        public ICollection<DeviceType_DTO> Types { get; set; }

        /// <summary>
        /// Fixed class code serialised with every instance of this type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "0c3c083a63b87d845ca7932534d9be4d";
    }
    /// <summary>
    /// Device-specific subtype of StateReason_DTO. Only the class code differs.
    /// </summary>
    public class DeviceStateReason_DTO : StateReason_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "680976ad19b324a9301b724b4d0ac8c2";
    }


    /// <summary>
    /// State update record bound to a Device.
    /// </summary>
    public class DeviceStateUpdateRecord_DTO : StateUpdateRecord_DTO
    {

        /* The Device associated with the State Update Record */
        [JsonPropertyName("device")]
        public Device_DTO Device { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "107ada9e8ddaf6349e6c6b777506e923";
    }

    /// <summary>
    /// Device-specific task type. It is the entity type argument for DeviceTaskCreate,
    /// DeviceTaskUpdate and DeviceTaskReset.
    /// </summary>
    public class DeviceTask_DTO : ImmsTask_DTO
    {

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2b212005d0292afd92ceb7e68378a65d";
    }

    /// <summary>
    /// Device-specific subtype of TaskBulkImport_DTO. Only the class code differs.
    /// </summary>
    public class DeviceTaskBulkImport_DTO : TaskBulkImport_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "ce8905e9bb4d72ee758aa3114d3f8a6a";
    }

    /// <summary>
    /// Create action for a Device Task. Subject and TaskSetTemplate are sent next to whatever
    /// EntityEditAction carries. Left null, they are written as null unless the serializer options
    /// skip nulls.
    /// </summary>
    public class DeviceTaskCreate : EntityEditAction<DeviceTask_DTO>
    {
        /* The Service Request that is the subject of the Device Task being created */
        [JsonPropertyName("subject")]
        public SR_DTO Subject { get; set; }

        /* The Task Template to be used when creating the Device Task */
        [JsonPropertyName("taskSetTemplate")]
        public DeviceTaskSetTemplate_DTO TaskSetTemplate { get; set; }
    }

    /// <summary>
    /// Job state for generating Device Tasks.
    /// </summary>
    public class DeviceTaskGeneratorJob_DTO : JobState_DTO
    {
        /// <summary>
        /// A single string rather than a collection. Several rule IDs have to be encoded into one
        /// value by the caller.
        /// </summary>
        [JsonPropertyName("ruleIds")]
        public string RuleIds { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "404f825e4715110f11486d83e2111bfe";
    }
    /// <summary>
    /// Empty subclass that gives material usage edits a Device Task-specific type. Any members come
    /// from MaterialUsageEdit.
    /// </summary>
    public class DeviceTaskMaterialUsageEdit : MaterialUsageEdit
    {

    }
    /// <summary>
    /// Empty subclass that gives miscellaneous usage edits a Device Task-specific type.
    /// </summary>
    public class DeviceTaskMiscellaneousUsageEdit : MiscellaneousUsageEdit
    {
    }
    /// <summary>
    /// Reset action fixed to DeviceTask_DTO. All members come from TaskReset.
    /// </summary>
    public class DeviceTaskReset : TaskReset<DeviceTask_DTO>
    {
    }

    /// <summary>
    /// Device-specific subtype of TaskSet_DTO. Only the class code differs.
    /// </summary>
    public class DeviceTaskSet_DTO : TaskSet_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "66e2e30b03a8365203f1152e02acfb77";
    }

    /// <summary>
    /// Task set template for Devices.
    /// </summary>
    public class DeviceTaskSetTemplate_DTO : ImmsTaskSetTemplate_DTO
    {

        [JsonPropertyName("deviceTypes")]
        public ICollection<DeviceTaskSetTemplateDeviceType_DTO> DeviceTypes { get; set; }

        /// <summary>
        /// Points to another template of the same type. A template that reaches itself through
        /// Source forms a cycle during serialisation.
        /// </summary>
        [JsonPropertyName("source")]
        public DeviceTaskSetTemplate_DTO Source { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "4a458fa21ca5fb27bbf9a601ce99f68b";
    }

    /// <summary>
    /// Join between a task set template and a Device Type. Each side also holds a collection of
    /// these joins, so the pair is mutually referencing.
    /// </summary>
    public class DeviceTaskSetTemplateDeviceType_DTO : EntityWithId_DTO
    {

        /* The Device Task Set Template associated to the Device Type */
        [JsonPropertyName("deviceTaskSetTemplate")]
        public DeviceTaskSetTemplate_DTO DeviceTaskSetTemplate { get; set; }

        /* The Device Type used to created Device Task Sets for Devices of this type */
        [JsonPropertyName("deviceType")]
        public DeviceType_DTO DeviceType { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "a9fa7ff41caefa2f08517ee30afc3031";
    }


    /// <summary>
    /// Task update carrying filled-in form data. WFD is limited to WorkFormData_DTO subtypes.
    /// FormData is virtual so a subclass can replace the property.
    /// </summary>
    public abstract class DeviceTaskSubmitForm<WFD> : DeviceTaskUpdate where WFD : WorkFormData_DTO
    {

        /* The filled out Work form for the Device Task being updated */
        [JsonPropertyName("formData")]
        public virtual WFD FormData { get; set; }
    }
    /// <summary>
    /// Fixes the form data type to native form data.
    /// </summary>
    public class DeviceTaskSubmitNativeForm : DeviceTaskSubmitForm<WorkFormNativeData_MDTO>
    {
    }
    /// <summary>
    /// Fixes the form data type to PDF form data.
    /// </summary>
    public class DeviceTaskSubmitPDFForm : DeviceTaskSubmitForm<WorkFormPDFData_DTO>
    {
    }
    /// <summary>
    /// Task template for Devices. Its DeviceTypes joins point back here through DeviceTaskTemplate.
    /// </summary>
    public class DeviceTaskTemplate_DTO : ImmsTaskTemplate_DTO
    {

        /* The Device Types linked to the Device Task Template */
        [JsonPropertyName("deviceTypes")]
        public ICollection<DeviceTaskTemplateDeviceType_DTO> DeviceTypes { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "ab747e020004b2454d891edd533a332e";
    }

    /// <summary>
    /// Per-Device-Type settings for a task template. Formula and FormulaHours are plain strings,
    /// evaluated in UnitOfMeasure. A null UnitOfMeasure sends no unit.
    /// </summary>
    public class DeviceTaskTemplateDeviceType_DTO : EntityWithId_DTO
    {

        /* Device Task Templates defining the Device Task that is generated for a Device with this
           Device Type. */
        [JsonPropertyName("deviceTaskTemplate")]
        public DeviceTaskTemplate_DTO DeviceTaskTemplate { get; set; }

        /* Device Types defining the Device Task that is generated for Devices of this type */
        [JsonPropertyName("deviceType")]
        public DeviceType_DTO DeviceType { get; set; }

        /* The Form to be filled out during a task for devices of this Device Type */
        [JsonPropertyName("form")]
        public WorkForm_DTO Form { get; set; }

        /* The formula used to calculate the price of a Task for a Device of this type */
        [JsonPropertyName("formula")]
        public string Formula { get; set; }


        /* The formula used to calculate the hours associated with a Task for a Device of this type */
        [JsonPropertyName("formulaHours")]
        public string FormulaHours { get; set; }

        /* The units of measure the formula will be evaluated with */
        [JsonPropertyName("unitOfMeasure")]
        public MeasureUnit? UnitOfMeasure { get; set; }

        /// <summary>
        /// Fixed class code serialised with every instance of this type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "e82620bc7736999ca1c85ada4910cd53";
    }


    /// <summary>
    /// Update action for a Device Task. It uses DeviceTask_DTO as the entity but the Device
    /// attribute types. Its update record type is DeviceTaskUpdate_DTO, not DeviceUpdate_DTO.
    /// </summary>
    public class DeviceTaskUpdate : EntityUpdateAction<DeviceTask_DTO, DeviceAttributeString_DTO, DeviceAttributeLong_DTO, DeviceAttributeDouble_DTO, DeviceAttributeChoice_DTO, DeviceAttributeDatetime_DTO, DeviceAttributeFile_DTO, DeviceTaskUpdate_DTO>
    {

        /* The Service Request that is the subject of the Device Task being updated */
        [JsonPropertyName("subject")]
        public SR_DTO Subject { get; set; }
    }

    /// <summary>
    /// Update record for a Device Task. ReferencedModelVersion is nullable, so an unset version is
    /// sent as null rather than zero.
    /// </summary>
    public class DeviceTaskUpdate_DTO : TaskUpdate_DTO
    {

        /* Contains a tag that allows the client to verify that a subject has not been updated since
           the device was read) */
        [JsonPropertyName("history")]
        public DeviceHistory_DTO History { get; set; }

        /* The Device Model version the Device Task update was created using */
        [JsonPropertyName("referencedModelVersion")]
        public int? ReferencedModelVersion { get; set; }

        /// <summary>
        /// Fixed class code serialised with every instance of this type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f37b2b625a03fe8b9cb0393a47aa577f";
    }
    /// <summary>
    /// Transition action on a Device. Unlike the task actions, the entity is Device_MDTO. Which of
    /// AssetInstallation and AssetUninstallation is read depends on the transition's mode.
    /// ScopeSRId is null when no Service Request scopes the transition.
    /// </summary>
    public class DeviceTransit : EntityTransitAction<Device_MDTO, DeviceAttributeString_DTO, DeviceAttributeLong_DTO, DeviceAttributeDouble_DTO, DeviceAttributeChoice_DTO, DeviceAttributeDatetime_DTO, DeviceAttributeFile_DTO, DeviceUpdate_DTO, DeviceMachineTransition_DTO>
    {

        /* The Asset Installation used to install an asset into a device. This property is used when
           the transition has a Transition Mode of Create New Update Installation or hydrate
           Device Installation. */
        [JsonPropertyName("assetInstallation")]
        public AssetInstallation AssetInstallation { get; set; }

        /* The Uninstallation used to uninstall an asset into a device. This property is used when
           the transition has a Transition Mode of Create New Update Replacement or hydrate
           Replacement. */
        [JsonPropertyName("assetUninstallation")]
        public AssetUninstallation AssetUninstallation { get; set; }

        /* The Internal ID of the Service Request being used to resolve the Device */
        [JsonPropertyName("scopeSRId")]
        public long? ScopeSRId { get; set; }
    }
    /// <summary>
    /// Device Type definition. It refers to Devices, templates, Life Cycle, forms and connection
    /// rules, and most of those refer back to a DeviceType_DTO. A loaded graph is therefore cyclic
    /// when serialised. It implements ICanBeDisabled.
    /// </summary>
    public class DeviceType_DTO : EntityType_DTO, ICanBeDisabled
    {
        /* Indicates if the Device Type can only have connection with Devices of other
           allowed Types. If false connections can be created with any Device */
        [JsonPropertyName("allowedConnections")]
        public ICollection<DeviceTypeAllowedConnection_DTO> AllowedConnections { get; set; }

        /* Indictes if allowed connections should also be restricted by the 'from' or 'to' ports
           of the link */
        [JsonPropertyName("allowedConnectionsByPort")]
        public bool AllowedConnectionsByPort { get; set; }

        /* List of Attributes linked to the Device Type */
        [JsonPropertyName("attributes")]
        public ICollection<DeviceTypeAttribute_DTO> Attributes { get; set; }

        /* The current active template. Note, this value can be one of the collection of
           Templates or can be null */
        [JsonPropertyName("currentTemplate")]
        public AssemblyTemplate_DTO CurrentTemplate { get; set; }

        /* Indicates the class of device to be created. Allows classification of Devices that will
           appear in different sections of the front end apps. */
        [JsonPropertyName("deviceClass")]
        public DeviceClass? DeviceClass { get; set; }

        /* The Devices of the specified Device Type. Devices can only be created on Templates that
           use the device type */
        [JsonPropertyName("devices")]
        public ICollection<Device_DTO> Devices { get; set; }

        /* The forms associated with the Device Type */
        [JsonPropertyName("forms")]
        public ICollection<WorkFormDeviceType_DTO> Forms { get; set; }

        /* Indicates if the Devices of this Type should have their progress reported on in Work
           Progress Report Activities */
        [JsonPropertyName("includeWorkProgressReport")]
        public bool IncludeWorkProgressReport { get; set; }

        /* Any Device Types that this Device Type can be created as a Link on */
        [JsonPropertyName("linkType")]
        public ICollection<DeviceLinkTypeDeviceType_DTO> LinkType { get; set; }

        /* The Life Cycle associated with the Device Type */
        [JsonPropertyName("machine")]
        public DeviceStateMachine_DTO Machine { get; set; }

        /* The PM Plans associated with the Device Type */
        [JsonPropertyName("pmPlanDeviceTypes")]
        public ICollection<PMPlanDeviceType_DTO> PmPlanDeviceTypes { get; set; }

        /* The PM Rules associated with the Device Type */
        [JsonPropertyName("pmRuleDeviceTypes")]
        public ICollection<PMRuleDeviceType_DTO> PmRuleDeviceTypes { get; set; }

        /* Indicates if a Device of this Type requires at least one port */
        [JsonPropertyName("portsRequired")]
        public bool PortsRequired { get; set; }

        /* Indicates if a Device of the specified Device Type will support the installation of an
           Asset. */
        [JsonPropertyName("supportsAssets")]
        public bool SupportsAssets { get; set; }

        /* The Device Templates of the specified Device Type */
        [JsonPropertyName("templates")]
        public ICollection<AssemblyTemplate_DTO> Templates { get; set; }

        /// <summary>
        /// Fixed class code serialised with every instance of this type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "c17baffe29ee4477e8c8d10d05853b71";
    }
    /// <summary>
    /// One connection rule between MainType and LinkType. AllowedFrom and AllowedTo are separate
    /// flags, so each direction must be set on its own. Both default to false.
    /// </summary>
    public class DeviceTypeAllowedConnection_DTO : EntityWithId_DTO
    {

        /* Indicated if the Link Type identified is allowed to be connected from Devices of the
           Device Type. For example if Main Type is Double Main Valve, Link Type is Valve Extension
           and Allowed From is True then all Valve Extensions are allowed to connect to a
           Double Main Valve Device */
        [JsonPropertyName("allowedFrom")]
        public bool AllowedFrom { get; set; }

        /// <summary>
        /// Defaults to false. It is not derived from AllowedFrom.
        /// </summary>
        [JsonPropertyName("allowedTo")]
        public bool AllowedTo { get; set; }

        /* The Device Type of Links that this connection is allowed to be connected to */
        [JsonPropertyName("linkType")]
        public DeviceType_DTO LinkType { get; set; }

        /* The Device Type that is defining the parameters for the allowed connection. */
        [JsonPropertyName("mainType")]
        public DeviceType_DTO MainType { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "250088e684268857fb0a23e8fd24d232";
    }
    /// <summary>
    /// Attribute association for a Device Type. The two formula flags report which data the formula
    /// reads: link data, device data, or both.
    /// </summary>
    public class DeviceTypeAttribute_DTO : EavAssociation_DTO
    {

        /* Device Type linked to an Attribute. When a Device of this Device Type is created the
           associated Attributes will be created on the Device with a null value */
        [JsonPropertyName("deviceType")]
        public DeviceType_DTO DeviceType { get; set; }

        /* Indicates if the Formula of the Device Type Attribute is using the Link Data */
        [JsonPropertyName("formulaHasLink")]
        public bool FormulaHasLink { get; set; }

        /* Indicates if the Formula of the Device Type Attribute is using the Device Data */
        [JsonPropertyName("formulaHasParentEav")]
        public bool FormulaHasParentEav { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "245f2cfbbabd51135beb4559f0004c4f";
    }
    /// <summary>
    /// Device Type-specific state behaviour. Only the class code differs from the base.
    /// </summary>
    public class DeviceTypeAttributeStateBehavior_DTO : EavStateBehavior_DTO
    {

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "d925a3567e0e8d79a29a6a00652ff24e";
    }
    /// <summary>
    /// Query filter for Device Type attribute state behaviours. UpdatedAfter is in milliseconds
    /// here, unlike the DateTime on DevicesGet and the ticks on DeviceUpdateFetchData.
    /// MetadataLastModified takes the strings Active and/or Inactive, not dates.
    /// </summary>
    public class DeviceTypeAttributeStateBehaviorGetData
    {

        /* Allows callers to specify the IDs of the Parent Contracts of the
           Device Type Attribute State Behavior to be returned by the query */
        [JsonPropertyName("contractIds")]
        public ISet<long> ContractIds { get; set; }

        /* Allows callers to specify the Internal IDs of the Device Types that are used to
           identify the Device Type Attribute State Behavior to be returned by the query.
           There is a limit of 250,000 internal IDs that can be specified, if more are provided
           the request will be rejected. */
        [JsonPropertyName("deviceTypeIds")]
        public ISet<long> DeviceTypeIds { get; set; }

        /* Allows callers to specify the modified date of the Metadata collection. Values can be:
           Active, Inactive. Both Values can be present in this collection. */
        [JsonPropertyName("metadataLastModified")]
        public ISet<string> MetadataLastModified { get; set; }

        /* Instructs the response to return Device Type Attribute State Behavior Dependencies.
           See Device Type Attribute State Behavior for details on dependencies */
        [JsonPropertyName("skipDependencies")]
        public bool SkipDependencies { get; set; }

        /* Allows callers to specify a date time value (in milliseconds); The response will then
           be limited to Subject Type Attribute State Behaviors that have received an update
           after the value specified. This is useful in making synchronisation calls to
           minimise the amount of data to be transferred in the response when making repeat
           queries */
        [JsonPropertyName("updatedAfter")]
        public long? UpdatedAfter { get; set; }
    }
    /// <summary>
    /// Update action on a Device. It can carry native and PDF form data side by side. Either may be
    /// left null. AssetInstallation here covers both install and uninstall.
    /// </summary>
    public class DeviceUpdate : EntityUpdateAction<Device_MDTO, DeviceAttributeString_DTO, DeviceAttributeLong_DTO, DeviceAttributeDouble_DTO, DeviceAttributeChoice_DTO, DeviceAttributeDatetime_DTO, DeviceAttributeFile_DTO, DeviceUpdate_DTO>
    {

        /* The Asset Installation used to install or uninstall an asset into a device. */
        [JsonPropertyName("assetInstallation")]
        public AssetInstallation AssetInstallation { get; set; }

        [JsonPropertyName("workFormNativeData")]
        public WorkFormNativeData_MDTO WorkFormNativeData { get; set; }

        [JsonPropertyName("workFormPDFData")]
        public WorkFormPDFData_DTO WorkFormPDFData { get; set; }
    }

    /// <summary>
    /// Update record for a Device. InstalledAsset and UninstalledAsset are separate, so one update
    /// can report both.
    /// </summary>
    public class DeviceUpdate_DTO : DeploymentUpdate_DTO
    {

        /* The Device Issue that is being recorded as part of the Device Update */
        [JsonPropertyName("deviceIssue")]
        public DeviceIssue_DTO DeviceIssue { get; set; }

        /* Contains a tag that allows the client to verify that a subject has not been updated since
           the device was read) */
        [JsonPropertyName("history")]
        public DeviceHistory_DTO History { get; set; }

        /* The asset that was installed on the Device during this Update */
        [JsonPropertyName("installedAsset")]
        public Asset_DTO InstalledAsset { get; set; }

        /* The asset that was uninstalled on the Device during this Update */
        [JsonPropertyName("uninstalledAsset")]
        public Asset_DTO UninstalledAsset { get; set; }

        /// <summary>
        /// Fixed class code serialised with every instance of this type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "c3d16b7b64400f1d8f899a25bf57f2d6";
    }

    /// <summary>
    /// Published form of a Device update. It has no ClassCode override and references Device_PDTO
    /// rather than Device_DTO.
    /// </summary>
    public class DeviceUpdate_PDTO : EntityUpdate_PDTO
    {

        /* The Device that the published update was applied to */
        [JsonPropertyName("device")]
        public Device_PDTO Device { get; set; }
    }
    /// <summary>
    /// Fetch filter for Device Updates. UpdatedAfter is in ticks here, and sending milliseconds or
    /// seconds instead selects a different cut-off. AttachmentsOnly and TransitionsOnly both narrow
    /// the result, and setting both combines the narrowing.
    /// </summary>
    public class DeviceUpdateFetchData
    {

        /* Allows callers to indicate if the response should include only File data, in this case
           updates that are not files will be suppressed and only updates that produce publish
           attachments. */
        [JsonPropertyName("attachmentsOnly")]
        public bool AttachmentsOnly { get; set; }

        /* Allows callers to specify the IDs of the Parent Contracts of the
           Device Updates to be returned by the query */
        [JsonPropertyName("contractIds")]
        public ISet<long> ContractIds { get; set; }

        /* Allows callers to specify the Internal IDs of the Device that are used to identify the
           Device Update to be returned by the fetch. There is a limit of 250,000 internal IDs
           that can be specified, if more are provided the request will be rejected. */
        [JsonPropertyName("deviceIds")]
        public ISet<long> DeviceIds { get; set; }

        /* Allows callers to specify the modified date of the Metadata collection. Values can be:
           Active, Inactive. Both Values can be present in Subject Update collection.
           Otherwise, only the corresponding Subject Updates will be returned by the request. */
        [JsonPropertyName("metadataLastModified")]
        public ISet<string> MetadataLastModified { get; set; }

        /* Instructs the response to return Device Update Dependencies.
           See Device Update for details on dependencies */
        [JsonPropertyName("skipDependencies")]
        public bool SkipDependencies { get; set; }

        /* Allows callers to select to obtain Device transition updates only. */
        [JsonPropertyName("transitionsOnly")]
        public bool TransitionsOnly { get; set; }

        /* Allows callers to specify a date time value (in ticks); The response
           will then be limited to Device Updates that have
           received an update after the value specify. This is useful in making
           synchronisation calls to minimise the amount of data to be transferred in the
           response when making repeat queries */
        [JsonPropertyName("updatedAfter")]
        public long? UpdatedAfter { get; set; }
    }
    /// <summary>
    /// Filter for published Device updates, with paging from the base type. The date bounds are
    /// nullable longs, and null leaves that bound open. The ID lists are collections, not sets, so
    /// duplicates are sent as given.
    /// </summary>
    public class DeviceUpdateFieldFilters_PIDTO : PublishPaging_PIDTO
    {

        /* The contract IDs of the targets */
        [JsonPropertyName("contractIds")]
        public ICollection<long> ContractIds { get; set; }

        /* The Device IDs of the targets. */
        [JsonPropertyName("deviceIds")]
        public ICollection<long> DeviceIds { get; set; }

        /* Allows for the selection of targets that have the right end date after the supplied
           date time */
        [JsonPropertyName("endDateAfter")]
        public long? EndDateAfter { get; set; }

        /* Allows for the selection of targets that have the right end date before the supplied
           date time */
        [JsonPropertyName("endDateBefore")]
        public long? EndDateBefore { get; set; }

        /* Allows for the selection of targets that have the right start date after the supplied
           date time */
        [JsonPropertyName("startDateAfter")]
        public long? StartDateAfter { get; set; }


        /* Allows for the selection of targets that have the right start date before the supplied
           date time */
        [JsonPropertyName("startDateBefore")]
        public long? StartDateBefore { get; set; }

        /* The System Element Type IDs of the targets */
        [JsonPropertyName("systemElementTypeIds")]
        public ICollection<long> SystemElementTypeIds { get; set; }

        /* The target status IDs of the target */
        [JsonPropertyName("targetStatusIds")]
        public ICollection<long> TargetStatusIds { get; set; }

        /* Indicates if the Device update is for the device installation */
        [JsonPropertyName("transitionsOnly")]
        public bool TransitionsOnly { get; set; }

        /* The IDs of the Device Updates that are being filtered. */
        [JsonPropertyName("updateIds")]
        public ICollection<long> UpdateIds { get; set; }
    }
    /// <summary>
    /// Size with optional height, length and width. The single Units value applies to all three.
    /// Unlike the DTOs above, it implements IClassCode directly, and ClassCode is virtual so a
    /// subclass can supply its own value.
    /// </summary>
    public class Dimensions_DTO : IClassCode
    {
        [JsonPropertyName("height")]
        public float? Height { get; set; }

        [JsonPropertyName("length")]
        public float? Length { get; set; }


        [JsonPropertyName("units")]
        public MeasureUnit? Units { get; set; }

        [JsonPropertyName("width")]
        public float? Width { get; set; }

        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; } = "57a95fe49e449a7e2e0dc9a61a27fee6";
    }
}
