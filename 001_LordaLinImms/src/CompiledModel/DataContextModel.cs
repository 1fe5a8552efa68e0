/*
 * Builds the runtime Entity Framework Core model for DataContext by filling in this RuntimeModel
 * subclass in a fixed order. Initialize first creates the entity types through static Create
 * helpers: types with no base come first, then derived types, each given the handle of its already
 * built base. With every handle assigned, it wires foreign keys, each passing a dependent and a
 * principal type. Because both ends already exist, cycles and self-references are possible. It
 * then attaches per-type annotations and registers two mapped database functions that bind to
 * static methods of DataContext.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Internal;
using LordaLin.Imms.Data;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    public partial class DataContextModel : Microsoft.EntityFrameworkCore.Metadata.RuntimeModel
    {
        /// <summary>
        /// Runs as three passes that share nothing but the local handles. First come the Create
        /// calls, then the CreateForeignKey calls, then the CreateAnnotations calls, and last the
        /// model-level annotations. Each handle returned by Create is passed to every later call
        /// for that type. A type therefore has to be created before any key names it as dependent
        /// or principal. C# definite assignment enforces this: moving a foreign-key call above the
        /// Create that assigns one of its arguments stops the code from compiling.
        /// </summary>
        private void Initialize()
        {
            // Types created with only the model as an argument come first. None of these calls
            // takes another entity type, so their order among themselves does not matter to the
            // compiler. Creating all of them before any foreign key allows keys to point both
            // ways. For example, asset gets a key to assetUpdate; assetUpdate later gets a key to
            // assetHistory; and assetHistory gets a key back to asset.
            var activity = ActivityEntityType.Create(this);
            var activityCategory = ActivityCategoryEntityType.Create(this);
            var assemblyTemplate = AssemblyTemplateEntityType.Create(this);
            var assemblyTemplateElement = AssemblyTemplateElementEntityType.Create(this);
            var assemblyTemplateElementAttributeChoice = AssemblyTemplateElementAttributeChoiceEntityType.Create(this);
            var assemblyTemplateElementAttributeChoiceCondition = AssemblyTemplateElementAttributeChoiceConditionEntityType.Create(this);
            var assemblyTemplateElementAttributeDatetime = AssemblyTemplateElementAttributeDatetimeEntityType.Create(this);
            var assemblyTemplateElementAttributeDouble = AssemblyTemplateElementAttributeDoubleEntityType.Create(this);
            var assemblyTemplateElementAttributeLong = AssemblyTemplateElementAttributeLongEntityType.Create(this);
            var assemblyTemplateElementAttributeString = AssemblyTemplateElementAttributeStringEntityType.Create(this);
            var assemblyTemplateElementLinkEavValueMatch = AssemblyTemplateElementLinkEavValueMatchEntityType.Create(this);
            var assemblyTemplateElementLinkTargetType = AssemblyTemplateElementLinkTargetTypeEntityType.Create(this);
            // asset opens a group of satellite types. lease, purchase and warranty each get a key
            // to asset and one to organization, and materializedPath gets a single key to asset.
            // price, price0 and price1 each hang off the lease, purchase or warranty created just
            // before them, not off asset directly.
            var asset = AssetEntityType.Create(this);
            var lease = LeaseEntityType.Create(this);
            // The numeric suffixes on Price types keep separate entity types and their helper
            // classes apart. price keys to lease, price0 to purchase and price1 to warranty. Each
            // handle has to stay paired with the helper class that created it.
            var price = PriceEntityType.Create(this);
            // Seven MaterializedPath types exist, each keyed to a single owner. materializedPath
            // goes to asset, materializedPath0 to assetHistory, materializedPath1 to device,
            // materializedPath2 to deviceHistory, materializedPath3 to location, materializedPath4
            // to problemCause and materializedPath5 to symptom. Each is created right after its
            // owner's other satellites begin.
            var materializedPath = MaterializedPathEntityType.Create(this);
            var purchase = PurchaseEntityType.Create(this);
            var price0 = Price0EntityType.Create(this);
            var warranty = WarrantyEntityType.Create(this);
            var price1 = Price1EntityType.Create(this);
            // Of the asset attribute-value types, the Choice, Datetime, Double, Long and String
            // variants key to asset and to eavAttribute, and Choice also keys to attributeChoice.
            // assetAttributeContract differs: its keys go to the derived assetAttribute type and
            // to contract. A file variant, assetAttributeFile, is created later as a subtype of
            // eavFile.
            var assetAttributeChoice = AssetAttributeChoiceEntityType.Create(this);
            var assetAttributeContract = AssetAttributeContractEntityType.Create(this);
            var assetAttributeDatetime = AssetAttributeDatetimeEntityType.Create(this);
            var assetAttributeDouble = AssetAttributeDoubleEntityType.Create(this);
            var assetAttributeLong = AssetAttributeLongEntityType.Create(this);
            var assetAttributeString = AssetAttributeStringEntityType.Create(this);
            // assetConditionCode keys to two users and to disposalConditionCode and
            // supplyConditionCode. Those two code types are created further down; that works
            // because keys are only wired after all creation.
            var assetConditionCode = AssetConditionCodeEntityType.Create(this);
            var assetContract = AssetContractEntityType.Create(this);
            var assetContractHistory = AssetContractHistoryEntityType.Create(this);
            // assetHistory starts a group that mirrors the asset group. lease0, materializedPath0,
            // purchase0 and warranty0 key to assetHistory the way their unsuffixed twins key to
            // asset. price2, price3 and price4 hang off lease0, purchase0 and warranty0. journal
            // is the extra member, keyed to assetHistory and to user.
            var assetHistory = AssetHistoryEntityType.Create(this);
            var journal = JournalEntityType.Create(this);
            var lease0 = Lease0EntityType.Create(this);
            var price2 = Price2EntityType.Create(this);
            var materializedPath0 = MaterializedPath0EntityType.Create(this);
            var purchase0 = Purchase0EntityType.Create(this);
            var price3 = Price3EntityType.Create(this);
            var warranty0 = Warranty0EntityType.Create(this);
            var price4 = Price4EntityType.Create(this);
            // Each of the five assetHistory value types keys to eavAttribute and to assetHistory.
            // Only the Choice variant adds a third key, to attributeChoice. Their key order is
            // eavAttribute first, which is the reverse of the asset value types.
            var assetHistoryChoice = AssetHistoryChoiceEntityType.Create(this);
            var assetHistoryDatetime = AssetHistoryDatetimeEntityType.Create(this);
            var assetHistoryDouble = AssetHistoryDoubleEntityType.Create(this);
            var assetHistoryLong = AssetHistoryLongEntityType.Create(this);
            var assetHistoryString = AssetHistoryStringEntityType.Create(this);
            // assetIssue carries sixteen foreign keys, the most of this group. assetIssueJobLog
            // keys twice to user, assetIssueJobLogEntity keys only to assetIssueJobLog, and
            // assetIssueSymptom joins assetIssue to symptom.
            var assetIssue = AssetIssueEntityType.Create(this);
            var assetIssueJobLog = AssetIssueJobLogEntityType.Create(this);
            var assetIssueJobLogEntity = AssetIssueJobLogEntityEntityType.Create(this);
            var assetIssueSymptom = AssetIssueSymptomEntityType.Create(this);
            // assetModel is followed by six one-key satellites, price5, price6, dimensions,
            // weight, dimensions0 and weight0, each keyed only to assetModel. Two of each kind
            // exist. Each numbered handle must go to its own numbered helper class in the later
            // passes.
            var assetModel = AssetModelEntityType.Create(this);
            var price5 = Price5EntityType.Create(this);
            var price6 = Price6EntityType.Create(this);
            var dimensions = DimensionsEntityType.Create(this);
            var weight = WeightEntityType.Create(this);
            var dimensions0 = Dimensions0EntityType.Create(this);
            var weight0 = Weight0EntityType.Create(this);
            // The five assetModel value types key to assetModel and eavAttribute, in that order.
            // Choice also keys to attributeChoice. This is the same shape as the asset value
            // types, with assetModel in place of asset.
            var assetModelAttributeChoice = AssetModelAttributeChoiceEntityType.Create(this);
            var assetModelAttributeDatetime = AssetModelAttributeDatetimeEntityType.Create(this);
            var assetModelAttributeDouble = AssetModelAttributeDoubleEntityType.Create(this);
            var assetModelAttributeLong = AssetModelAttributeLongEntityType.Create(this);
            var assetModelAttributeString = AssetModelAttributeStringEntityType.Create(this);
            // assetSetting is one of six setting types whose only key goes to instanceSetting. The
            // others are deviceSetting, feedbackSetting, fileTypeSetting, fouoSetting and
            // rulesOfBehaviorSetting. localSetting, created further down, gets no key at all.
            var assetSetting = AssetSettingEntityType.Create(this);
            var assetType = AssetTypeEntityType.Create(this);
            // assetTypeAttribute keys to assetType, to the derived assetAttribute type, to
            // attributeChoice and to fileMetaData. Its state-behavior companion keys to
            // assetTypeAttribute and to the base entityState, not to the derived assetState.
            var assetTypeAttribute = AssetTypeAttributeEntityType.Create(this);
            var assetTypeAttributeStateBehavior = AssetTypeAttributeStateBehaviorEntityType.Create(this);
            // attributeChoice keys to eavAttribute. attributeChoiceFilter holds two separate keys,
            // both to attributeChoice, so one filter row relates two choices.
            var attributeChoice = AttributeChoiceEntityType.Create(this);
            var attributeChoiceFilter = AttributeChoiceFilterEntityType.Create(this);
            // attributeGroup gets no foreign keys of its own here. It serves as the base handle
            // for the four derived group types created after the base-less pass: the asset,
            // device, location and sR attribute groups. eavAttribute keys to it.
            var attributeGroup = AttributeGroupEntityType.Create(this);
            // authenticationProvider has no keys of its own. authenticationProviderProperty keys
            // to it, and so do user and userHistory, which are derived types created later.
            var authenticationProvider = AuthenticationProviderEntityType.Create(this);
            var authenticationProviderProperty = AuthenticationProviderPropertyEntityType.Create(this);
            // autoProcessor keys twice to user and is the base of sRProcessor. sRProcessor adds
            // one key of its own, to contract. immsEntityUpdate also keys to autoProcessor.
            var autoProcessor = AutoProcessorEntityType.Create(this);
            // benchmarkTime keys to sR. benchmarkTimeMetric has no keys of its own but is the
            // principal for the at-risk and past-due subscription metric types.
            var benchmarkTime = BenchmarkTimeEntityType.Create(this);
            var benchmarkTimeMetric = BenchmarkTimeMetricEntityType.Create(this);
            // billOfMaterial keys to user, sR and user again. address keys only to billOfMaterial.
            // billOfMaterialItem keys to billOfMaterial, organization and assetModel, and carries
            // price7. purchaseOrder and purchasingInfo, created later, key to billOfMaterial and
            // billOfMaterialItem.
            var billOfMaterial = BillOfMaterialEntityType.Create(this);
            var address = AddressEntityType.Create(this);
            var billOfMaterialItem = BillOfMaterialItemEntityType.Create(this);
            var price7 = Price7EntityType.Create(this);
            // billableLabor keys to laborCategory and to the derived immsEntityUpdate, and carries
            // price8. activity also keys to billableLabor.
            var billableLabor = BillableLaborEntityType.Create(this);
            var price8 = Price8EntityType.Create(this);
            // budget keys to contract, device and two users. budgetCategory keys twice to user.
            // budgetItem has seven keys: assetModel, assetType, budgetCategory, budget, device and
            // two users. price9 hangs off budgetItem.
            var budget = BudgetEntityType.Create(this);
            var budgetCategory = BudgetCategoryEntityType.Create(this);
            var budgetItem = BudgetItemEntityType.Create(this);
            var price9 = Price9EntityType.Create(this);
            // choiceSet has no keys of its own. choiceSetValue keys to it, and choiceSet is the
            // base of five choice-set subtypes created in the derived pass.
            var choiceSet = ChoiceSetEntityType.Create(this);
            var choiceSetValue = ChoiceSetValueEntityType.Create(this);
            // compliance keys to deviceCompositionCompliance, which is created later in this pass.
            // That works because keys are wired only after every Create call.
            var compliance = ComplianceEntityType.Create(this);
            // contactVerification keys to person and to pointOfContact. It is the base for the
            // email and mobile verification subtypes, which inherit those keys and add none of
            // their own.
            var contactVerification = ContactVerificationEntityType.Create(this);
            // contract is followed by ten satellites, each with contract as its first key. The
            // exceptions are contractSRTemplate, which has no other key, and contractTemplateJob,
            // which keys only to users. contractTemplateLink holds two keys, both to contract.
            var contract = ContractEntityType.Create(this);
            var contractDefaultAssignee = ContractDefaultAssigneeEntityType.Create(this);
            var contractFormTemplate = ContractFormTemplateEntityType.Create(this);
            var contractJobNumber = ContractJobNumberEntityType.Create(this);
            var contractLocation = ContractLocationEntityType.Create(this);
            var contractPrintoutTemplate = ContractPrintoutTemplateEntityType.Create(this);
            var contractSRTemplate = ContractSRTemplateEntityType.Create(this);
            var contractTemplateJob = ContractTemplateJobEntityType.Create(this);
            var contractTemplateLink = ContractTemplateLinkEntityType.Create(this);
            var contractWorkForm = ContractWorkFormEntityType.Create(this);
            // crashLog is created and annotated but gets no foreign-key call.
            var crashLog = CrashLogEntityType.Create(this);
            // currentGeolocation keys to user, and geolocation keys to currentGeolocation. This
            // gives a two-step chain from user to a geolocation row.
            var currentGeolocation = CurrentGeolocationEntityType.Create(this);
            var geolocation = GeolocationEntityType.Create(this);
            // defaultLeadTimeProfile keys twice to user. Its rule type keys twice to deviceState
            // and once to the profile. The rule device-type link joins a rule to deviceType.
            var defaultLeadTimeProfile = DefaultLeadTimeProfileEntityType.Create(this);
            var defaultLeadTimeProfileRule = DefaultLeadTimeProfileRuleEntityType.Create(this);
            var defaultLeadTimeProfileRuleDeviceType = DefaultLeadTimeProfileRuleDeviceTypeEntityType.Create(this);
            // deletedSR keys to contract and user. deletedTask keys to user, workForm and
            // taskTemplate, and is the base of deletedDeviceTask and deletedPMTask.
            var deletedSR = DeletedSREntityType.Create(this);
            var deletedTask = DeletedTaskEntityType.Create(this);
            // deploymentHistory keys to asset and device. deploymentData and deploymentData0 have
            // identical key shapes: deploymentHistory, then sR, then wT. deploymentUpdate later
            // holds two keys to deploymentHistory.
            var deploymentHistory = DeploymentHistoryEntityType.Create(this);
            var deploymentData = DeploymentDataEntityType.Create(this);
            var deploymentData0 = DeploymentData0EntityType.Create(this);
            // designConnectorProfile keys twice to user. Its element rule keys to the profile and
            // to deviceType, and the rule attribute keys only to the rule. drawingSet also keys to
            // the profile.
            var designConnectorElementRule = DesignConnectorElementRuleEntityType.Create(this);
            var designConnectorElementRuleAttribute = DesignConnectorElementRuleAttributeEntityType.Create(this);
            var designConnectorProfile = DesignConnectorProfileEntityType.Create(this);
            // device has twelve keys and its own materializedPath1. Many device satellites follow,
            // most keyed to device, though some point at the derived deviceAttribute type instead.
            var device = DeviceEntityType.Create(this);
            var materializedPath1 = MaterializedPath1EntityType.Create(this);
            // The device job types share one shape: two keys to user, then one to device. This
            // covers deviceAssetComplianceJob, deviceComplianceJob and deviceInheritedEavJob.
            // deviceBulkTransitionJob swaps device for deviceState, and
            // devicePlannedDateGeneratorJob keys only to users.
            var deviceAssetComplianceJob = DeviceAssetComplianceJobEntityType.Create(this);
            var deviceAttributeChoice = DeviceAttributeChoiceEntityType.Create(this);
            var deviceAttributeConditionChoice = DeviceAttributeConditionChoiceEntityType.Create(this);
            var deviceAttributeContract = DeviceAttributeContractEntityType.Create(this);
            var deviceAttributeDatetime = DeviceAttributeDatetimeEntityType.Create(this);
            var deviceAttributeDouble = DeviceAttributeDoubleEntityType.Create(this);
            var deviceAttributeLocationChoice = DeviceAttributeLocationChoiceEntityType.Create(this);
            var deviceAttributeLocationType = DeviceAttributeLocationTypeEntityType.Create(this);
            var deviceAttributeLong = DeviceAttributeLongEntityType.Create(this);
            var deviceAttributeString = DeviceAttributeStringEntityType.Create(this);
            var deviceBorderColor = DeviceBorderColorEntityType.Create(this);
            var deviceBulkTransitionJob = DeviceBulkTransitionJobEntityType.Create(this);
            var deviceComplianceJob = DeviceComplianceJobEntityType.Create(this);
            var deviceCompositionCompliance = DeviceCompositionComplianceEntityType.Create(this);
            var deviceConnection = DeviceConnectionEntityType.Create(this);
            var deviceContract = DeviceContractEntityType.Create(this);
            // deviceHistory mirrors device and has journal0 and materializedPath2 keyed to it. Its
            // five value types key to eavAttribute and deviceHistory, with Choice adding
            // attributeChoice.
            var deviceHistory = DeviceHistoryEntityType.Create(this);
            var journal0 = Journal0EntityType.Create(this);
            var materializedPath2 = MaterializedPath2EntityType.Create(this);
            var deviceHistoryChoice = DeviceHistoryChoiceEntityType.Create(this);
            var deviceHistoryDatetime = DeviceHistoryDatetimeEntityType.Create(this);
            var deviceHistoryDouble = DeviceHistoryDoubleEntityType.Create(this);
            var deviceHistoryLong = DeviceHistoryLongEntityType.Create(this);
            var deviceHistoryString = DeviceHistoryStringEntityType.Create(this);
            // deviceIncompliance keys to device and is the base of deviceFieldFormulaIncompliance,
            // which adds no key of its own.
            var deviceIncompliance = DeviceIncomplianceEntityType.Create(this);
            var deviceInheritedEavJob = DeviceInheritedEavJobEntityType.Create(this);
            var deviceIssue = DeviceIssueEntityType.Create(this);
            // deviceLink is among the most heavily keyed types, with seven separate keys to
            // device. deviceLinkType keys twice to user. deviceLinkTypeDeviceType keys twice to
            // deviceType and once to deviceLinkType.
            var deviceLink = DeviceLinkEntityType.Create(this);
            var deviceLinkType = DeviceLinkTypeEntityType.Create(this);
            var deviceLinkTypeDeviceType = DeviceLinkTypeDeviceTypeEntityType.Create(this);
            var devicePlannedDateGeneratorJob = DevicePlannedDateGeneratorJobEntityType.Create(this);
            var deviceSetting = DeviceSettingEntityType.Create(this);
            var deviceStateDependency = DeviceStateDependencyEntityType.Create(this);
            var deviceStateDeviceStateMachineLink = DeviceStateDeviceStateMachineLinkEntityType.Create(this);
            var deviceTaskSetTemplateDeviceType = DeviceTaskSetTemplateDeviceTypeEntityType.Create(this);
            var deviceTaskTemplateDeviceType = DeviceTaskTemplateDeviceTypeEntityType.Create(this);
            // deviceType keys to two users, to assemblyTemplate and to the derived
            // deviceStateMachine. assemblyTemplate also keys back to deviceType, so the two form a
            // cycle.
            var deviceType = DeviceTypeEntityType.Create(this);
            var deviceTypeAllowedConnection = DeviceTypeAllowedConnectionEntityType.Create(this);
            var deviceTypeAttribute = DeviceTypeAttributeEntityType.Create(this);
            var deviceTypeAttributeStateBehavior = DeviceTypeAttributeStateBehaviorEntityType.Create(this);
            var devicesAssetModelBoundValuesJob = DevicesAssetModelBoundValuesJobEntityType.Create(this);
            var disposalConditionCode = DisposalConditionCodeEntityType.Create(this);
            // downloadJob is created and annotated but gets no foreign-key call.
            var downloadJob = DownloadJobEntityType.Create(this);
            // drawing keys to the derived drawingCategory, to two users, and to drawingSet,
            // fileMetaData and location. drawingAssembly, drawingDesignator, drawingDeviceName,
            // drawingPin and drawingThumbnail all key back to drawing.
            var drawing = DrawingEntityType.Create(this);
            var drawingAssembly = DrawingAssemblyEntityType.Create(this);
            var drawingDesignator = DrawingDesignatorEntityType.Create(this);
            var drawingDeviceName = DrawingDeviceNameEntityType.Create(this);
            var drawingPin = DrawingPinEntityType.Create(this);
            var drawingSet = DrawingSetEntityType.Create(this);
            var drawingSetContract = DrawingSetContractEntityType.Create(this);
            var drawingThumbnail = DrawingThumbnailEntityType.Create(this);
            // These six types are bases for the derived pass. eavAttribute has five subtypes,
            // eavFile ten, entityCategory three, entityState five, entityStateMachine five and
            // entityUpdate three. Their own keys, such as eavFile to fileMetaData, are wired in
            // the key pass and are inherited by their subtypes.
            var eavAttribute = EavAttributeEntityType.Create(this);
            var eavFile = EavFileEntityType.Create(this);
            var eavFileThumbnail = EavFileThumbnailEntityType.Create(this);
            var entityCategory = EntityCategoryEntityType.Create(this);
            var entityState = EntityStateEntityType.Create(this);
            var entityStateMachine = EntityStateMachineEntityType.Create(this);
            var entityUpdate = EntityUpdateEntityType.Create(this);
            var entityUpdateGroup = EntityUpdateGroupEntityType.Create(this);
            // The twenty-nine FTS_ types are created here and annotated later. None of them
            // appears in any CreateForeignKey call, so they have no relationships with any other
            // type.
            var fTS_Asset = FTS_AssetEntityType.Create(this);
            var fTS_AssetAttributeDouble = FTS_AssetAttributeDoubleEntityType.Create(this);
            var fTS_AssetAttributeLong = FTS_AssetAttributeLongEntityType.Create(this);
            var fTS_AssetAttributeString = FTS_AssetAttributeStringEntityType.Create(this);
            var fTS_AssetModel = FTS_AssetModelEntityType.Create(this);
            var fTS_AssetType = FTS_AssetTypeEntityType.Create(this);
            var fTS_Device = FTS_DeviceEntityType.Create(this);
            var fTS_DeviceAttributeDouble = FTS_DeviceAttributeDoubleEntityType.Create(this);
            var fTS_DeviceAttributeLong = FTS_DeviceAttributeLongEntityType.Create(this);
            var fTS_DeviceAttributeString = FTS_DeviceAttributeStringEntityType.Create(this);
            var fTS_DeviceType = FTS_DeviceTypeEntityType.Create(this);
            var fTS_Drawing = FTS_DrawingEntityType.Create(this);
            var fTS_DrawingSet = FTS_DrawingSetEntityType.Create(this);
            var fTS_EavFile = FTS_EavFileEntityType.Create(this);
            var fTS_EntityUpdate = FTS_EntityUpdateEntityType.Create(this);
            var fTS_JobNumber = FTS_JobNumberEntityType.Create(this);
            var fTS_Location = FTS_LocationEntityType.Create(this);
            var fTS_LocationType = FTS_LocationTypeEntityType.Create(this);
            var fTS_SR = FTS_SREntityType.Create(this);
            var fTS_SrAttributeDouble = FTS_SrAttributeDoubleEntityType.Create(this);
            var fTS_SrAttributeLong = FTS_SrAttributeLongEntityType.Create(this);
            var fTS_SrAttributeString = FTS_SrAttributeStringEntityType.Create(this);
            var fTS_WT = FTS_WTEntityType.Create(this);
            var fTS_WorkForm = FTS_WorkFormEntityType.Create(this);
            var fTS_WorkFormData = FTS_WorkFormDataEntityType.Create(this);
            var fTS_WorkFormRevision = FTS_WorkFormRevisionEntityType.Create(this);
            var fTS_WorkFormValueDouble = FTS_WorkFormValueDoubleEntityType.Create(this);
            var fTS_WorkFormValueLong = FTS_WorkFormValueLongEntityType.Create(this);
            var fTS_WorkFormValueString = FTS_WorkFormValueStringEntityType.Create(this);
            // feedbackJob has no keys. feedbackSetting and fouoSetting key to instanceSetting.
            // fileMetaData keys to user and is the principal for many file, drawing, thumbnail and
            // attribute types below.
            var feedbackJob = FeedbackJobEntityType.Create(this);
            var feedbackSetting = FeedbackSettingEntityType.Create(this);
            var fileMetaData = FileMetaDataEntityType.Create(this);
            var fileTypeSetting = FileTypeSettingEntityType.Create(this);
            var fouoSetting = FouoSettingEntityType.Create(this);
            // holiday keys only to workCalendar. contract also keys to workCalendar.
            var holiday = HolidayEntityType.Create(this);
            // initialDeviceIssue has the same keys as deviceIssue, in the same order, with one
            // extra key to deviceIssue inserted fourth.
            var initialDeviceIssue = InitialDeviceIssueEntityType.Create(this);
            var instanceSetting = InstanceSettingEntityType.Create(this);
            // invoice carries seven price satellites, price10 through price16, each keyed only to
            // invoice. invoiceItem keys to invoice and carries price17 and price18.
            var invoice = InvoiceEntityType.Create(this);
            var price10 = Price10EntityType.Create(this);
            var price11 = Price11EntityType.Create(this);
            var price12 = Price12EntityType.Create(this);
            var price13 = Price13EntityType.Create(this);
            var price14 = Price14EntityType.Create(this);
            var price15 = Price15EntityType.Create(this);
            var price16 = Price16EntityType.Create(this);
            var invoiceItem = InvoiceItemEntityType.Create(this);
            var price17 = Price17EntityType.Create(this);
            var price18 = Price18EntityType.Create(this);
            // jobNumber keys to two users and to organization. contract, contractJobNumber,
            // contractLocation, pMRule and sR all key to it.
            var jobNumber = JobNumberEntityType.Create(this);
            // laborCategory has no keys. laborRate keys to laborCategory and to serviceTerms, and
            // carries price19.
            var laborCategory = LaborCategoryEntityType.Create(this);
            var laborRate = LaborRateEntityType.Create(this);
            var price19 = Price19EntityType.Create(this);
            var localSetting = LocalSettingEntityType.Create(this);
            // location keys to two users, to itself and to locationType. address0, geolocation0
            // and materializedPath3 each key only to location.
            var location = LocationEntityType.Create(this);
            var address0 = Address0EntityType.Create(this);
            var geolocation0 = Geolocation0EntityType.Create(this);
            var materializedPath3 = MaterializedPath3EntityType.Create(this);
            // The location value types follow the same split as the asset ones. Choice, Datetime,
            // Double, Long and String key to eavAttribute and location. locationAttributeContract
            // instead keys to the derived locationAttribute type and to contract.
            var locationAttributeChoice = LocationAttributeChoiceEntityType.Create(this);
            var locationAttributeContract = LocationAttributeContractEntityType.Create(this);
            var locationAttributeDatetime = LocationAttributeDatetimeEntityType.Create(this);
            var locationAttributeDouble = LocationAttributeDoubleEntityType.Create(this);
            var locationAttributeLong = LocationAttributeLongEntityType.Create(this);
            var locationAttributeString = LocationAttributeStringEntityType.Create(this);
            // locationType has no keys of its own. locationTypeAttribute keys to the derived
            // locationAttribute, attributeChoice, fileMetaData and locationType.
            // locationTypeParent keys twice to locationType.
            var locationType = LocationTypeEntityType.Create(this);
            var locationTypeAttribute = LocationTypeAttributeEntityType.Create(this);
            var locationTypeParent = LocationTypeParentEntityType.Create(this);
            // logicalState keys to entityState, and machineTransition keys to entityStateMachine,
            // permission, entityState twice and itself. Each is the base of five subtypes created
            // in the derived pass.
            var logicalState = LogicalStateEntityType.Create(this);
            var machineTransition = MachineTransitionEntityType.Create(this);
            // materialUsage keys to assetModel and to the derived immsEntityUpdate, and carries
            // price20. miscellaneousUsage keys only to immsEntityUpdate and carries price21.
            var materialUsage = MaterialUsageEntityType.Create(this);
            var price20 = Price20EntityType.Create(this);
            var miscellaneousUsage = MiscellaneousUsageEntityType.Create(this);
            var price21 = Price21EntityType.Create(this);
            // organization has no keys of its own but is a principal for many types. address1,
            // organizationStructure, organizationPointOfContact, organizationRole and
            // organizationUser key to it. organizationStructure0, created later, keys to user
            // instead.
            var organization = OrganizationEntityType.Create(this);
            var address1 = Address1EntityType.Create(this);
            var organizationStructure = OrganizationStructureEntityType.Create(this);
            var organizationPointOfContact = OrganizationPointOfContactEntityType.Create(this);
            var organizationRole = OrganizationRoleEntityType.Create(this);
            var organizationUser = OrganizationUserEntityType.Create(this);
            // pMPlan keys to contract and two users. Its four link types each pair another
            // principal with pMPlan: device, deviceType, location or workForm, with pMPlan second.
            var pMPlan = PMPlanEntityType.Create(this);
            var pMPlanDevice = PMPlanDeviceEntityType.Create(this);
            var pMPlanDeviceType = PMPlanDeviceTypeEntityType.Create(this);
            var pMPlanLocation = PMPlanLocationEntityType.Create(this);
            var pMPlanWorkForm = PMPlanWorkFormEntityType.Create(this);
            // pMRule keys to sRCategory, contract, jobNumber, the derived pMRuleUpdate and two
            // users. Most pMRule link types pair it with one other principal.
            // pMRuleDeviceLogicalStateType keys only to pMRule.
            var pMRule = PMRuleEntityType.Create(this);
            var pMRuleAssignee = PMRuleAssigneeEntityType.Create(this);
            var pMRuleDevice = PMRuleDeviceEntityType.Create(this);
            var pMRuleDeviceLogicalStateType = PMRuleDeviceLogicalStateTypeEntityType.Create(this);
            var pMRuleDeviceType = PMRuleDeviceTypeEntityType.Create(this);
            var pMRuleLocation = PMRuleLocationEntityType.Create(this);
            var pMRuleParentDevice = PMRuleParentDeviceEntityType.Create(this);
            // paymentTerms has no keys. serviceTerms keys to it.
            var paymentTerms = PaymentTermsEntityType.Create(this);
            // permission keys twice to user. eavAttribute, machineTransition, taskTemplate,
            // rolePermission and the derived sRCategory key to it.
            var permission = PermissionEntityType.Create(this);
            // person has no keys of its own. address2, geolocation1 and contactInfo key to it.
            // personHistory has address3, geolocation2 and contactInfo0 in the same pattern, and
            // pointOfContact has contactInfo1. person and personHistory are the bases of user and
            // userHistory.
            var person = PersonEntityType.Create(this);
            var address2 = Address2EntityType.Create(this);
            var geolocation1 = Geolocation1EntityType.Create(this);
            var contactInfo = ContactInfoEntityType.Create(this);
            var personHistory = PersonHistoryEntityType.Create(this);
            var address3 = Address3EntityType.Create(this);
            var geolocation2 = Geolocation2EntityType.Create(this);
            var contactInfo0 = ContactInfo0EntityType.Create(this);
            var pointOfContact = PointOfContactEntityType.Create(this);
            var contactInfo1 = ContactInfo1EntityType.Create(this);
            // powerDBDeviceGuid keys only to user. printoutRecipient keys to contract and user,
            // and priority keys only to contract.
            var powerDBDeviceGuid = PowerDBDeviceGuidEntityType.Create(this);
            var printoutRecipient = PrintoutRecipientEntityType.Create(this);
            var priority = PriorityEntityType.Create(this);
            // problemCause keys three times to user and once to itself, and carries
            // materializedPath4. sR holds two separate keys to problemCause.
            var problemCause = ProblemCauseEntityType.Create(this);
            var materializedPath4 = MaterializedPath4EntityType.Create(this);
            // productionCell keys to two users and to productionLine, which has no keys. Its three
            // link types pair productionCell with deviceType, user or taskTemplateType.
            var productionCell = ProductionCellEntityType.Create(this);
            var productionCellDeviceType = ProductionCellDeviceTypeEntityType.Create(this);
            var productionCellPerson = ProductionCellPersonEntityType.Create(this);
            var productionCellTaskTemplateType = ProductionCellTaskTemplateTypeEntityType.Create(this);
            var productionLine = ProductionLineEntityType.Create(this);
            // purchaseOrder keys to billOfMaterial, purchaseOrderLine keys to purchaseOrder, and
            // purchasingInfo keys to billOfMaterialItem.
            var purchaseOrder = PurchaseOrderEntityType.Create(this);
            var purchaseOrderLine = PurchaseOrderLineEntityType.Create(this);
            var purchasingInfo = PurchasingInfoEntityType.Create(this);
            var requestLog = RequestLogEntityType.Create(this);
            var resolution = ResolutionEntityType.Create(this);
            // role has no keys. rolePermission keys to permission and role, and userRole keys to
            // role and user.
            var role = RoleEntityType.Create(this);
            var rolePermission = RolePermissionEntityType.Create(this);
            var rulesOfBehaviorSetting = RulesOfBehaviorSettingEntityType.Create(this);
            // sR carries chargeSummary and six price types. price22 through price25 key to
            // chargeSummary, while price26 and price27 key straight to sR, even though they are
            // created after chargeSummary.
            var sR = SREntityType.Create(this);
            var chargeSummary = ChargeSummaryEntityType.Create(this);
            var price22 = Price22EntityType.Create(this);
            var price23 = Price23EntityType.Create(this);
            var price24 = Price24EntityType.Create(this);
            var price25 = Price25EntityType.Create(this);
            var price26 = Price26EntityType.Create(this);
            var price27 = Price27EntityType.Create(this);
            // sRAssignee keys to sR then user. The five sR value types key to eavAttribute then
            // sR, and Choice adds attributeChoice.
            var sRAssignee = SRAssigneeEntityType.Create(this);
            var sRAttributeChoice = SRAttributeChoiceEntityType.Create(this);
            var sRAttributeDatetime = SRAttributeDatetimeEntityType.Create(this);
            var sRAttributeDouble = SRAttributeDoubleEntityType.Create(this);
            var sRAttributeLong = SRAttributeLongEntityType.Create(this);
            var sRAttributeString = SRAttributeStringEntityType.Create(this);
            // sRCategoryAttribute and sRCategoryAttributeSymptomCondition key to each other,
            // forming a two-way pair. Creating all types first is what lets both keys be wired.
            var sRCategoryAttribute = SRCategoryAttributeEntityType.Create(this);
            var sRCategoryAttributeCondition = SRCategoryAttributeConditionEntityType.Create(this);
            var sRCategoryAttributeStateBehavior = SRCategoryAttributeStateBehaviorEntityType.Create(this);
            var sRCategoryAttributeSymptomCondition = SRCategoryAttributeSymptomConditionEntityType.Create(this);
            var sRCategoryAttributeSymptomConditionSymptom = SRCategoryAttributeSymptomConditionSymptomEntityType.Create(this);
            var sRCategoryDeviceType = SRCategoryDeviceTypeEntityType.Create(this);
            var sRCategoryFieldBehavior = SRCategoryFieldBehaviorEntityType.Create(this);
            var sRCategoryStateFieldBehavior = SRCategoryStateFieldBehaviorEntityType.Create(this);
            var sRCategorySymptom = SRCategorySymptomEntityType.Create(this);
            // sRDefaultNotification keys to user. Its event, state and state-reason types each key
            // to it. The state and state-reason types also key to the derived sRState and
            // sRStateReason.
            var sRDefaultNotification = SRDefaultNotificationEntityType.Create(this);
            var sRDefaultNotificationEvent = SRDefaultNotificationEventEntityType.Create(this);
            var sRDefaultNotificationState = SRDefaultNotificationStateEntityType.Create(this);
            var sRDefaultNotificationStateReason = SRDefaultNotificationStateReasonEntityType.Create(this);
            // sRHistory has seven keys: sRCategory, contract, user, location, priority, sR and
            // sRState. Its five value types follow the eavAttribute-then-owner order, and the
            // sRHistoryFile subtype comes later.
            var sRHistory = SRHistoryEntityType.Create(this);
            var sRHistoryChoice = SRHistoryChoiceEntityType.Create(this);
            var sRHistoryDatetime = SRHistoryDatetimeEntityType.Create(this);
            var sRHistoryDouble = SRHistoryDoubleEntityType.Create(this);
            var sRHistoryLong = SRHistoryLongEntityType.Create(this);
            var sRHistoryString = SRHistoryStringEntityType.Create(this);
            var sRInitialSymptom = SRInitialSymptomEntityType.Create(this);
            // sRLink holds two keys to sR plus one to sRLinkType. sRLinkType keys twice to user.
            var sRLink = SRLinkEntityType.Create(this);
            var sRLinkType = SRLinkTypeEntityType.Create(this);
            // sRRule keys to contract, priority, sRCategory and two users. It is the base of
            // sRTaskRule, which adds a key to locationType.
            var sRRule = SRRuleEntityType.Create(this);
            var sRStateMachineLink = SRStateMachineLinkEntityType.Create(this);
            // sRSubscription keys to user and sR. Most of the types that follow key to
            // sRSubscription plus one filter principal. sRSubscriptionMobile keys to person and sR
            // instead, and the Event and Priority variants key only to sRSubscription.
            var sRSubscription = SRSubscriptionEntityType.Create(this);
            var sRSubscriptionAtRiskMetric = SRSubscriptionAtRiskMetricEntityType.Create(this);
            var sRSubscriptionContract = SRSubscriptionContractEntityType.Create(this);
            var sRSubscriptionDevice = SRSubscriptionDeviceEntityType.Create(this);
            var sRSubscriptionDeviceType = SRSubscriptionDeviceTypeEntityType.Create(this);
            var sRSubscriptionEvent = SRSubscriptionEventEntityType.Create(this);
            var sRSubscriptionInvoiceState = SRSubscriptionInvoiceStateEntityType.Create(this);
            var sRSubscriptionInvoiceStateReason = SRSubscriptionInvoiceStateReasonEntityType.Create(this);
            var sRSubscriptionLocation = SRSubscriptionLocationEntityType.Create(this);
            var sRSubscriptionMobile = SRSubscriptionMobileEntityType.Create(this);
            var sRSubscriptionPastDueMetric = SRSubscriptionPastDueMetricEntityType.Create(this);
            var sRSubscriptionPerson = SRSubscriptionPersonEntityType.Create(this);
            var sRSubscriptionPriority = SRSubscriptionPriorityEntityType.Create(this);
            var sRSubscriptionSRCategory = SRSubscriptionSRCategoryEntityType.Create(this);
            var sRSubscriptionSRState = SRSubscriptionSRStateEntityType.Create(this);
            var sRSubscriptionSRStateReason = SRSubscriptionSRStateReasonEntityType.Create(this);
            var sRSubscriptionSymptom = SRSubscriptionSymptomEntityType.Create(this);
            var sRSubscriptionWTState = SRSubscriptionWTStateEntityType.Create(this);
            var sRSubscriptionWTStateReason = SRSubscriptionWTStateReasonEntityType.Create(this);
            // sRSymptom keys to deviceIssue, sR and symptom. sRInitialSymptom has the same shape,
            // with initialDeviceIssue in place of deviceIssue.
            var sRSymptom = SRSymptomEntityType.Create(this);
            // The sRTaskRule link types pair sRTaskRule with device, deviceType, location or a
            // device system. The Device and DeviceType links each have a further link type that
            // keys to the derived deviceTaskSetTemplate.
            var sRTaskRuleDevice = SRTaskRuleDeviceEntityType.Create(this);
            var sRTaskRuleDeviceTaskSetTemplate = SRTaskRuleDeviceTaskSetTemplateEntityType.Create(this);
            var sRTaskRuleDeviceType = SRTaskRuleDeviceTypeEntityType.Create(this);
            var sRTaskRuleDeviceTypeTaskSetTemplate = SRTaskRuleDeviceTypeTaskSetTemplateEntityType.Create(this);
            var sRTaskRuleLocation = SRTaskRuleLocationEntityType.Create(this);
            var sRTaskRuleSystem = SRTaskRuleSystemEntityType.Create(this);
            // geolocation3 keys to sRUpdate, which is a derived type created near the end of the
            // derived pass. The key is wired after both exist.
            var geolocation3 = Geolocation3EntityType.Create(this);
            var sRUpdateAssignee = SRUpdateAssigneeEntityType.Create(this);
            // schedule keys only to pMRule. The serverUpdate dependency, payload and
            // rollback-refresh types each key only to serverUpdateJob, which itself has no keys.
            var schedule = ScheduleEntityType.Create(this);
            var serverUpdateDependency = ServerUpdateDependencyEntityType.Create(this);
            var serverUpdateJob = ServerUpdateJobEntityType.Create(this);
            var serverUpdatePayload = ServerUpdatePayloadEntityType.Create(this);
            var serverUpdateRollbackRefresh = ServerUpdateRollbackRefreshEntityType.Create(this);
            // serviceBudget keys to contract and two users, and carries price28. Its category and
            // location link types pair it with sRCategory or location. serviceTerms keys to
            // paymentTerms, carries price29 and price30, and is the base of two terms subtypes.
            var serviceBudget = ServiceBudgetEntityType.Create(this);
            var price28 = Price28EntityType.Create(this);
            var serviceBudgetCategory = ServiceBudgetCategoryEntityType.Create(this);
            var serviceBudgetLocation = ServiceBudgetLocationEntityType.Create(this);
            var serviceTerms = ServiceTermsEntityType.Create(this);
            var price29 = Price29EntityType.Create(this);
            var price30 = Price30EntityType.Create(this);
            // smsContractNotificationRule keys to contract, user, person and user again.
            var smsContractNotificationRule = SmsContractNotificationRuleEntityType.Create(this);
            // stateReason keys to entityState. stateUpdateRecord keys to stateReason, entityState,
            // machineTransition, itself twice and entityUpdateWithState. Each is the base of five
            // subtypes.
            var stateReason = StateReasonEntityType.Create(this);
            var stateUpdateRecord = StateUpdateRecordEntityType.Create(this);
            var supplyConditionCode = SupplyConditionCodeEntityType.Create(this);
            var sustainmentDeviceIdsToDelete = SustainmentDeviceIdsToDeleteEntityType.Create(this);
            // symptom keys three times to user and once to itself, and carries materializedPath5.
            // symptomOccurrences keys to contract, deviceType and symptom.
            var symptom = SymptomEntityType.Create(this);
            var materializedPath5 = MaterializedPath5EntityType.Create(this);
            var symptomOccurrences = SymptomOccurrencesEntityType.Create(this);
            // task and taskSet are bases for the task hierarchy. task has ten keys, including
            // workFormData, taskUpdate and taskSet. taskSet keys only to taskSetTemplate.
            var task = TaskEntityType.Create(this);
            var taskSet = TaskSetEntityType.Create(this);
            // These link types chain together. taskSetEntityStateLink joins entityState to
            // taskSetTemplate. The TaskTemplateLink type joins that link to immsTaskTemplate.
            // taskToTaskTemplatePrecondition joins the TaskTemplateLink to taskTemplate.
            var taskSetEntityStateLink = TaskSetEntityStateLinkEntityType.Create(this);
            var taskSetEntityStateTaskTemplateLink = TaskSetEntityStateTaskTemplateLinkEntityType.Create(this);
            // taskSetTemplate keys to two users and to entityStateMachine. Its attribute-choice
            // and no-value-attribute types key to attributeChoice or eavAttribute and then to the
            // template.
            var taskSetTemplate = TaskSetTemplateEntityType.Create(this);
            var taskSetTemplateAttributeChoice = TaskSetTemplateAttributeChoiceEntityType.Create(this);
            var taskSetTemplateNoValueAttribute = TaskSetTemplateNoValueAttributeEntityType.Create(this);
            var taskStatusReason = TaskStatusReasonEntityType.Create(this);
            // taskTemplate keys to two users, to permission and to taskTemplateType. Its three
            // attribute link types each pair taskTemplate with attributeChoice or eavAttribute.
            var taskTemplate = TaskTemplateEntityType.Create(this);
            var taskTemplateAttributeChoice = TaskTemplateAttributeChoiceEntityType.Create(this);
            var taskTemplateEavInclude = TaskTemplateEavIncludeEntityType.Create(this);
            var taskTemplateNoValueAttribute = TaskTemplateNoValueAttributeEntityType.Create(this);
            var taskTemplateType = TaskTemplateTypeEntityType.Create(this);
            var taskToTaskTemplatePrecondition = TaskToTaskTemplatePreconditionEntityType.Create(this);
            // taskWT keys to immsTask and wT. unavailableScheduleBlock keys three times to user
            // and once to unavailableBlockCategory.
            var taskWT = TaskWTEntityType.Create(this);
            var unavailableBlockCategory = UnavailableBlockCategoryEntityType.Create(this);
            var unavailableScheduleBlock = UnavailableScheduleBlockEntityType.Create(this);
            // updateFile keys to fileMetaData and entityUpdate. updateFileThumbnail keys to
            // fileMetaData and updateFile, the same pairing used by drawingThumbnail and
            // eavFileThumbnail.
            var updateFile = UpdateFileEntityType.Create(this);
            var updateFileThumbnail = UpdateFileThumbnailEntityType.Create(this);
            // organizationStructure0 keys to user, unlike organizationStructure, which keys to
            // organization.
            var organizationStructure0 = OrganizationStructure0EntityType.Create(this);
            // userMobileSession and userPermission key only to user. userPermissionContract keys
            // to contract and userPermission.
            var userMobileSession = UserMobileSessionEntityType.Create(this);
            var userPermission = UserPermissionEntityType.Create(this);
            var userPermissionContract = UserPermissionContractEntityType.Create(this);
            var userRole = UserRoleEntityType.Create(this);
            // valueRange has no keys. valueRangeAttributeChoice keys to attributeChoice and
            // valueRange, and workFormAttribute also keys to valueRange.
            var valueRange = ValueRangeEntityType.Create(this);
            var valueRangeAttributeChoice = ValueRangeAttributeChoiceEntityType.Create(this);
            // wT carries chargeSummary0 and price31 through price34, all four keyed to
            // chargeSummary0. Unlike the sR group, no price type keys straight to wT.
            var wT = WTEntityType.Create(this);
            var chargeSummary0 = ChargeSummary0EntityType.Create(this);
            var price31 = Price31EntityType.Create(this);
            var price32 = Price32EntityType.Create(this);
            var price33 = Price33EntityType.Create(this);
            var price34 = Price34EntityType.Create(this);
            var wTAssignee = WTAssigneeEntityType.Create(this);
            var wTDeviceIssue = WTDeviceIssueEntityType.Create(this);
            var wTStateMachineLink = WTStateMachineLinkEntityType.Create(this);
            // geolocation4 keys to wTUpdate, a derived type created later. This matches
            // geolocation3 and sRUpdate.
            var geolocation4 = Geolocation4EntityType.Create(this);
            var workCalendar = WorkCalendarEntityType.Create(this);
            // workForm keys to two users and to workFormRevision, and workFormRevision keys back
            // to workForm, so the two form a cycle.
            var workForm = WorkFormEntityType.Create(this);
            var workFormAttribute = WorkFormAttributeEntityType.Create(this);
            var workFormCategory = WorkFormCategoryEntityType.Create(this);
            var workFormCategoryLink = WorkFormCategoryLinkEntityType.Create(this);
            // workFormData keys to user, device, workFormRevision, sR, task and wT. It is the base
            // for native and PDF data types. workFormRevision is the base for native, PDF and
            // PowerDB revision types.
            var workFormData = WorkFormDataEntityType.Create(this);
            // The six WorkFormData link types each key to the derived workFormNativeData and to
            // the matching workFormValue type. The file variant keys to workFormValueFile, which
            // is an eavFile subtype.
            var workFormDataChoice = WorkFormDataChoiceEntityType.Create(this);
            var workFormDataDatetime = WorkFormDataDatetimeEntityType.Create(this);
            var workFormDataDouble = WorkFormDataDoubleEntityType.Create(this);
            var workFormDataFile = WorkFormDataFileEntityType.Create(this);
            var workFormDataLong = WorkFormDataLongEntityType.Create(this);
            var workFormDataString = WorkFormDataStringEntityType.Create(this);
            var workFormDeviceType = WorkFormDeviceTypeEntityType.Create(this);
            var workFormImage = WorkFormImageEntityType.Create(this);
            var workFormRevision = WorkFormRevisionEntityType.Create(this);
            var workFormSection = WorkFormSectionEntityType.Create(this);
            var workFormSectionCondition = WorkFormSectionConditionEntityType.Create(this);
            var workFormSectionConditionChoice = WorkFormSectionConditionChoiceEntityType.Create(this);
            var workFormSectionDeviceType = WorkFormSectionDeviceTypeEntityType.Create(this);
            // The five workFormValue types key to eavAttribute and workFormNativeData, and Choice
            // adds attributeChoice. Their file variant comes later as an eavFile subtype.
            var workFormValueChoice = WorkFormValueChoiceEntityType.Create(this);
            var workFormValueDatetime = WorkFormValueDatetimeEntityType.Create(this);
            var workFormValueDouble = WorkFormValueDoubleEntityType.Create(this);
            var workFormValueLong = WorkFormValueLongEntityType.Create(this);
            var workFormValueString = WorkFormValueStringEntityType.Create(this);
            // workProgressReport keys to two users, device and deviceState.
            var workProgressReport = WorkProgressReportEntityType.Create(this);
            // The derived pass starts here. Each Create here takes a second handle, the already
            // created base type, so the base's variable must be assigned above. The chains go up
            // to five levels. For example, entityUpdate is followed by entityUpdateWithState,
            // immsEntityUpdate, deploymentUpdate and finally assetUpdate, each line after its
            // parent.
            var assetAttributeGroup = AssetAttributeGroupEntityType.Create(this, attributeGroup);
            var deviceAttributeGroup = DeviceAttributeGroupEntityType.Create(this, attributeGroup);
            var locationAttributeGroup = LocationAttributeGroupEntityType.Create(this, attributeGroup);
            var sRAttributeGroup = SRAttributeGroupEntityType.Create(this, attributeGroup);
            // sRProcessor derives from autoProcessor, inheriting its two user keys and adding a
            // key to contract.
            var sRProcessor = SRProcessorEntityType.Create(this, autoProcessor);
            // Five subtypes share choiceSet as base. They add no foreign keys of their own here.
            var assetAttributeChoiceSet = AssetAttributeChoiceSetEntityType.Create(this, choiceSet);
            var deviceAttributeChoiceSet = DeviceAttributeChoiceSetEntityType.Create(this, choiceSet);
            var locationAttributeChoiceSet = LocationAttributeChoiceSetEntityType.Create(this, choiceSet);
            var sRAttributeChoiceSet = SRAttributeChoiceSetEntityType.Create(this, choiceSet);
            var workFormChoiceSet = WorkFormChoiceSetEntityType.Create(this, choiceSet);
            // The email and mobile verification subtypes share contactVerification's keys to
            // person and pointOfContact and add none.
            var emailVerification = EmailVerificationEntityType.Create(this, contactVerification);
            var mobileVerification = MobileVerificationEntityType.Create(this, contactVerification);
            // Both deleted-task subtypes extend deletedTask. The device one adds keys to contract,
            // device and sRTaskRule. The PM one adds contract, device and pMRule.
            var deletedDeviceTask = DeletedDeviceTaskEntityType.Create(this, deletedTask);
            var deletedPMTask = DeletedPMTaskEntityType.Create(this, deletedTask);
            // deviceFieldFormulaIncompliance inherits deviceIncompliance's key to device and adds
            // no key.
            var deviceFieldFormulaIncompliance = DeviceFieldFormulaIncomplianceEntityType.Create(this, deviceIncompliance);
            // Five attribute subtypes derive from eavAttribute. Several types key to these
            // subtypes rather than to eavAttribute, such as the attribute-contract types, the
            // type-attribute types and sR's key to workFormAttributeDefinition.
            var assetAttribute = AssetAttributeEntityType.Create(this, eavAttribute);
            var deviceAttribute = DeviceAttributeEntityType.Create(this, eavAttribute);
            var locationAttribute = LocationAttributeEntityType.Create(this, eavAttribute);
            var sRAttribute = SRAttributeEntityType.Create(this, eavAttribute);
            var workFormAttributeDefinition = WorkFormAttributeDefinitionEntityType.Create(this, eavAttribute);
            // Ten file subtypes derive from eavFile, each inheriting the key to fileMetaData. Most
            // key to eavAttribute and an owner. The asset and device history files key to
            // assetAttribute or deviceAttribute instead.
            var assemblyTemplateElementAttributeFile = AssemblyTemplateElementAttributeFileEntityType.Create(this, eavFile);
            var assetAttributeFile = AssetAttributeFileEntityType.Create(this, eavFile);
            var assetHistoryFile = AssetHistoryFileEntityType.Create(this, eavFile);
            var assetModelAttributeFile = AssetModelAttributeFileEntityType.Create(this, eavFile);
            var deviceAttributeFile = DeviceAttributeFileEntityType.Create(this, eavFile);
            var deviceHistoryFile = DeviceHistoryFileEntityType.Create(this, eavFile);
            var locationAttributeFile = LocationAttributeFileEntityType.Create(this, eavFile);
            var sRAttributeFile = SRAttributeFileEntityType.Create(this, eavFile);
            var sRHistoryFile = SRHistoryFileEntityType.Create(this, eavFile);
            var workFormValueFile = WorkFormValueFileEntityType.Create(this, eavFile);
            // Three category subtypes derive from entityCategory. assetCategory adds a key to
            // assetStateMachine, and sRCategory adds a key to permission.
            var assetCategory = AssetCategoryEntityType.Create(this, entityCategory);
            var drawingCategory = DrawingCategoryEntityType.Create(this, entityCategory);
            var sRCategory = SRCategoryEntityType.Create(this, entityCategory);
            // Five state subtypes derive from entityState. The same five-way split by owner
            // repeats for state machines, state reasons, transitions and state update records. The
            // logical-state family instead lists inventory where the others list asset.
            var assetState = AssetStateEntityType.Create(this, entityState);
            var deviceState = DeviceStateEntityType.Create(this, entityState);
            var invoiceState = InvoiceStateEntityType.Create(this, entityState);
            var sRState = SRStateEntityType.Create(this, entityState);
            var wTState = WTStateEntityType.Create(this, entityState);
            // Five state-machine subtypes derive from entityStateMachine. contract keys to
            // invoiceStateMachine and deviceType keys to deviceStateMachine.
            var assetStateMachine = AssetStateMachineEntityType.Create(this, entityStateMachine);
            var deviceStateMachine = DeviceStateMachineEntityType.Create(this, entityStateMachine);
            var invoiceStateMachine = InvoiceStateMachineEntityType.Create(this, entityStateMachine);
            var sRStateMachine = SRStateMachineEntityType.Create(this, entityStateMachine);
            var wTStateMachine = WTStateMachineEntityType.Create(this, entityStateMachine);
            // entityUpdate has three subtypes. entityUpdateWithState is itself the base of
            // immsEntityUpdate in the next level, so it must be assigned before that line.
            var deviceLinkUpdate = DeviceLinkUpdateEntityType.Create(this, entityUpdate);
            var entityUpdateWithState = EntityUpdateWithStateEntityType.Create(this, entityUpdate);
            var pMRuleUpdate = PMRuleUpdateEntityType.Create(this, entityUpdate);
            // The logical-state subtypes inherit logicalState's key to entityState and add none.
            var deviceLogicalState = DeviceLogicalStateEntityType.Create(this, logicalState);
            var inventoryLogicalState = InventoryLogicalStateEntityType.Create(this, logicalState);
            var invoiceLogicalState = InvoiceLogicalStateEntityType.Create(this, logicalState);
            var sRLogicalState = SRLogicalStateEntityType.Create(this, logicalState);
            var wTLogicalState = WTLogicalStateEntityType.Create(this, logicalState);
            // The transition subtypes inherit machineTransition's five keys and add none.
            var assetMachineTransition = AssetMachineTransitionEntityType.Create(this, machineTransition);
            var deviceMachineTransition = DeviceMachineTransitionEntityType.Create(this, machineTransition);
            var invoiceMachineTransition = InvoiceMachineTransitionEntityType.Create(this, machineTransition);
            var sRMachineTransition = SRMachineTransitionEntityType.Create(this, machineTransition);
            var wTMachineTransition = WTMachineTransitionEntityType.Create(this, machineTransition);
            // user derives from person and userHistory from personHistory. user is the principal
            // for far more keys than any other type, yet it is only created here. That works
            // because no key is wired until the pass below.
            var user = UserEntityType.Create(this, person);
            var userHistory = UserHistoryEntityType.Create(this, personHistory);
            // sRTaskRule derives from sRRule. The two service-terms subtypes add one key each:
            // contract for contractServiceTerms and priority for priorityServiceTerms.
            var sRTaskRule = SRTaskRuleEntityType.Create(this, sRRule);
            var contractServiceTerms = ContractServiceTermsEntityType.Create(this, serviceTerms);
            var priorityServiceTerms = PriorityServiceTermsEntityType.Create(this, serviceTerms);
            // The state-reason subtypes add no keys. The sR and wT reasons are principals for
            // subscription and notification filter types.
            var assetStateReason = AssetStateReasonEntityType.Create(this, stateReason);
            var deviceStateReason = DeviceStateReasonEntityType.Create(this, stateReason);
            var invoiceStateReason = InvoiceStateReasonEntityType.Create(this, stateReason);
            var sRStateReason = SRStateReasonEntityType.Create(this, stateReason);
            var wTStateReason = WTStateReasonEntityType.Create(this, stateReason);
            // Each state-update-record subtype adds one key back to its owner, for example
            // assetStateUpdateRecord to asset. The owners in turn key to these subtypes, which
            // forms a two-way pair for asset, device, invoice, sR and wT.
            var assetStateUpdateRecord = AssetStateUpdateRecordEntityType.Create(this, stateUpdateRecord);
            var deviceStateUpdateRecord = DeviceStateUpdateRecordEntityType.Create(this, stateUpdateRecord);
            var invoiceStateUpdateRecord = InvoiceStateUpdateRecordEntityType.Create(this, stateUpdateRecord);
            var sRStateUpdateRecord = SRStateUpdateRecordEntityType.Create(this, stateUpdateRecord);
            var wTStateUpdateRecord = WTStateUpdateRecordEntityType.Create(this, stateUpdateRecord);
            // formTask and immsTask derive from task. immsTask adds keys to asset, location and
            // two to sR. Both are bases one level further down.
            var formTask = FormTaskEntityType.Create(this, task);
            var immsTask = ImmsTaskEntityType.Create(this, task);
            // Three task-set subtypes derive from taskSet and add no keys here.
            var deviceTaskSet = DeviceTaskSetEntityType.Create(this, taskSet);
            var sRFormTaskSet = SRFormTaskSetEntityType.Create(this, taskSet);
            var wTFormTaskSet = WTFormTaskSetEntityType.Create(this, taskSet);
            // Both Imms template subtypes add a key to contract. Each is the base of further
            // subtypes below, so they must come before those lines.
            var immsTaskSetTemplate = ImmsTaskSetTemplateEntityType.Create(this, taskSetTemplate);
            var immsTaskTemplate = ImmsTaskTemplateEntityType.Create(this, taskTemplate);
            // The native and PDF data subtypes derive from workFormData. The PDF data subtype adds
            // a key to fileMetaData, as does the PDF revision subtype. The three revision subtypes
            // derive from workFormRevision.
            var workFormNativeData = WorkFormNativeDataEntityType.Create(this, workFormData);
            var workFormPDFData = WorkFormPDFDataEntityType.Create(this, workFormData);
            var workFormNativeRevision = WorkFormNativeRevisionEntityType.Create(this, workFormRevision);
            var workFormPDFRevision = WorkFormPDFRevisionEntityType.Create(this, workFormRevision);
            var workFormPowerDBRevision = WorkFormPowerDBRevisionEntityType.Create(this, workFormRevision);
            // immsEntityUpdate is the third level under entityUpdate. It adds eleven keys, one of
            // them to entityUpdate, its own root base.
            var immsEntityUpdate = ImmsEntityUpdateEntityType.Create(this, entityUpdateWithState);
            // These are the fourth-level task types. sRFormTask keys to sR and wTFormTask to wT.
            // deviceTask keys to device. pMTask keys to two users, device and pMRule.
            var sRFormTask = SRFormTaskEntityType.Create(this, formTask);
            var wTFormTask = WTFormTaskEntityType.Create(this, formTask);
            var deviceTask = DeviceTaskEntityType.Create(this, immsTask);
            var pMTask = PMTaskEntityType.Create(this, immsTask);
            // Three task-set-template subtypes derive from immsTaskSetTemplate. Only
            // deviceTaskSetTemplate adds a key, and that key points to itself.
            var deviceTaskSetTemplate = DeviceTaskSetTemplateEntityType.Create(this, immsTaskSetTemplate);
            var sRFormTaskSetTemplate = SRFormTaskSetTemplateEntityType.Create(this, immsTaskSetTemplate);
            var wTFormTaskSetTemplate = WTFormTaskSetTemplateEntityType.Create(this, immsTaskSetTemplate);
            // deviceTaskTemplate and formTaskTemplate derive from immsTaskTemplate.
            // formTaskTemplate adds a key to workForm and is the base of the sR and wT form task
            // templates.
            var deviceTaskTemplate = DeviceTaskTemplateEntityType.Create(this, immsTaskTemplate);
            var formTaskTemplate = FormTaskTemplateEntityType.Create(this, immsTaskTemplate);
            // These five types derive from immsEntityUpdate. deploymentUpdate keys twice to
            // deploymentHistory, sRUpdate to sRHistory and taskUpdate to taskStatusReason. The
            // invoice and wT updates add no keys.
            var deploymentUpdate = DeploymentUpdateEntityType.Create(this, immsEntityUpdate);
            var invoiceUpdate = InvoiceUpdateEntityType.Create(this, immsEntityUpdate);
            var sRUpdate = SRUpdateEntityType.Create(this, immsEntityUpdate);
            var taskUpdate = TaskUpdateEntityType.Create(this, immsEntityUpdate);
            var wTUpdate = WTUpdateEntityType.Create(this, immsEntityUpdate);
            var sRFormTaskTemplate = SRFormTaskTemplateEntityType.Create(this, formTaskTemplate);
            var wTFormTaskTemplate = WTFormTaskTemplateEntityType.Create(this, formTaskTemplate);
            // This is the deepest level, five down from entityUpdate. assetUpdate keys to
            // assetHistory. deviceUpdate keys to deviceIssue, deviceHistory and twice to asset.
            // deviceTaskUpdate keys to deviceHistory, and pMTaskUpdate adds none.
            var assetUpdate = AssetUpdateEntityType.Create(this, deploymentUpdate);
            var deviceUpdate = DeviceUpdateEntityType.Create(this, deploymentUpdate);
            var deviceTaskUpdate = DeviceTaskUpdateEntityType.Create(this, taskUpdate);
            var pMTaskUpdate = PMTaskUpdateEntityType.Create(this, taskUpdate);
            // caseListExportableQueryModel takes no base and is created last. Its one key, to the
            // derived sRCategory, is wired at the end of the key pass.
            var caseListExportableQueryModel = CaseListExportableQueryModelEntityType.Create(this);

            // The key pass starts here. Each CreateForeignKeyN call takes the dependent handle
            // first and the principal second. N selects which relationship that helper builds, so
            // swapping arguments between numbered calls would wire the wrong pair. activity has
            // eight keys, two of them to derived principals: immsTask and immsEntityUpdate.
            ActivityEntityType.CreateForeignKey1(activity, user);
            ActivityEntityType.CreateForeignKey2(activity, billableLabor);
            ActivityEntityType.CreateForeignKey3(activity, activityCategory);
            ActivityEntityType.CreateForeignKey4(activity, contract);
            ActivityEntityType.CreateForeignKey5(activity, sR);
            ActivityEntityType.CreateForeignKey6(activity, immsTask);
            ActivityEntityType.CreateForeignKey7(activity, immsEntityUpdate);
            ActivityEntityType.CreateForeignKey8(activity, wT);

            // assemblyTemplate keys to user and deviceType, while deviceType keys back to
            // assemblyTemplate. Both directions can be wired only because every handle already
            // exists.
            AssemblyTemplateEntityType.CreateForeignKey1(assemblyTemplate, user);
            AssemblyTemplateEntityType.CreateForeignKey2(assemblyTemplate, deviceType);

            // assemblyTemplateElement holds four distinct self-keys (1, 3, 5 and 6), three keys to
            // deviceType, and one each to deviceLinkType and assemblyTemplate. Each self-key is
            // its own relationship on the same type.
            AssemblyTemplateElementEntityType.CreateForeignKey1(assemblyTemplateElement, assemblyTemplateElement);
            AssemblyTemplateElementEntityType.CreateForeignKey2(assemblyTemplateElement, deviceType);
            AssemblyTemplateElementEntityType.CreateForeignKey3(assemblyTemplateElement, assemblyTemplateElement);
            AssemblyTemplateElementEntityType.CreateForeignKey4(assemblyTemplateElement, deviceLinkType);
            AssemblyTemplateElementEntityType.CreateForeignKey5(assemblyTemplateElement, assemblyTemplateElement);
            AssemblyTemplateElementEntityType.CreateForeignKey6(assemblyTemplateElement, assemblyTemplateElement);
            AssemblyTemplateElementEntityType.CreateForeignKey7(assemblyTemplateElement, deviceType);
            AssemblyTemplateElementEntityType.CreateForeignKey8(assemblyTemplateElement, assemblyTemplate);
            AssemblyTemplateElementEntityType.CreateForeignKey9(assemblyTemplateElement, deviceType);

            // The element value types put eavAttribute first and the element second. The
            // ChoiceCondition variant has no eavAttribute key, only attributeChoice and the
            // element.
            AssemblyTemplateElementAttributeChoiceEntityType.CreateForeignKey1(assemblyTemplateElementAttributeChoice, eavAttribute);
            AssemblyTemplateElementAttributeChoiceEntityType.CreateForeignKey2(assemblyTemplateElementAttributeChoice, assemblyTemplateElement);
            AssemblyTemplateElementAttributeChoiceEntityType.CreateForeignKey3(assemblyTemplateElementAttributeChoice, attributeChoice);

            AssemblyTemplateElementAttributeChoiceConditionEntityType.CreateForeignKey1(assemblyTemplateElementAttributeChoiceCondition, attributeChoice);
            AssemblyTemplateElementAttributeChoiceConditionEntityType.CreateForeignKey2(assemblyTemplateElementAttributeChoiceCondition, assemblyTemplateElement);

            AssemblyTemplateElementAttributeDatetimeEntityType.CreateForeignKey1(assemblyTemplateElementAttributeDatetime, eavAttribute);
            AssemblyTemplateElementAttributeDatetimeEntityType.CreateForeignKey2(assemblyTemplateElementAttributeDatetime, assemblyTemplateElement);

            AssemblyTemplateElementAttributeDoubleEntityType.CreateForeignKey1(assemblyTemplateElementAttributeDouble, eavAttribute);
            AssemblyTemplateElementAttributeDoubleEntityType.CreateForeignKey2(assemblyTemplateElementAttributeDouble, assemblyTemplateElement);

            AssemblyTemplateElementAttributeLongEntityType.CreateForeignKey1(assemblyTemplateElementAttributeLong, eavAttribute);
            AssemblyTemplateElementAttributeLongEntityType.CreateForeignKey2(assemblyTemplateElementAttributeLong, assemblyTemplateElement);

            AssemblyTemplateElementAttributeStringEntityType.CreateForeignKey1(assemblyTemplateElementAttributeString, eavAttribute);
            AssemblyTemplateElementAttributeStringEntityType.CreateForeignKey2(assemblyTemplateElementAttributeString, assemblyTemplateElement);

            // The link-match type adds a deviceType key after the eavAttribute and element keys.
            // The link-target type pairs deviceType with the element.
            AssemblyTemplateElementLinkEavValueMatchEntityType.CreateForeignKey1(assemblyTemplateElementLinkEavValueMatch, eavAttribute);
            AssemblyTemplateElementLinkEavValueMatchEntityType.CreateForeignKey2(assemblyTemplateElementLinkEavValueMatch, assemblyTemplateElement);
            AssemblyTemplateElementLinkEavValueMatchEntityType.CreateForeignKey3(assemblyTemplateElementLinkEavValueMatch, deviceType);

            AssemblyTemplateElementLinkTargetTypeEntityType.CreateForeignKey1(assemblyTemplateElementLinkTargetType, deviceType);
            AssemblyTemplateElementLinkTargetTypeEntityType.CreateForeignKey2(assemblyTemplateElementLinkTargetType, assemblyTemplateElement);

            // asset has twelve keys: four to user, and one each to assetConditionCode,
            // assetStateUpdateRecord, assetUpdate, location, assetModel, organization, itself and
            // assetState. assetStateUpdateRecord keys back to asset, and assetUpdate reaches asset
            // through assetHistory.
            AssetEntityType.CreateForeignKey1(asset, user);
            AssetEntityType.CreateForeignKey2(asset, assetConditionCode);
            AssetEntityType.CreateForeignKey3(asset, user);
            AssetEntityType.CreateForeignKey4(asset, user);
            AssetEntityType.CreateForeignKey5(asset, assetStateUpdateRecord);
            AssetEntityType.CreateForeignKey6(asset, assetUpdate);
            AssetEntityType.CreateForeignKey7(asset, location);
            AssetEntityType.CreateForeignKey8(asset, assetModel);
            AssetEntityType.CreateForeignKey9(asset, organization);
            AssetEntityType.CreateForeignKey10(asset, asset);
            AssetEntityType.CreateForeignKey11(asset, assetState);
            AssetEntityType.CreateForeignKey12(asset, user);

            // The satellites' keys are wired right after their owner's. lease, purchase and
            // warranty take asset first, then organization.
            LeaseEntityType.CreateForeignKey1(lease, asset);
            LeaseEntityType.CreateForeignKey2(lease, organization);

            // Each of these price and path types has exactly one key call, to the owner named in
            // its argument.
            PriceEntityType.CreateForeignKey1(price, lease);

            MaterializedPathEntityType.CreateForeignKey1(materializedPath, asset);

            PurchaseEntityType.CreateForeignKey1(purchase, asset);
            PurchaseEntityType.CreateForeignKey2(purchase, organization);

            Price0EntityType.CreateForeignKey1(price0, purchase);

            WarrantyEntityType.CreateForeignKey1(warranty, asset);
            WarrantyEntityType.CreateForeignKey2(warranty, organization);

            Price1EntityType.CreateForeignKey1(price1, warranty);

            // These value keys put asset first and eavAttribute second. This order is the opposite
            // of the element and history value types above and below.
            AssetAttributeChoiceEntityType.CreateForeignKey1(assetAttributeChoice, asset);
            AssetAttributeChoiceEntityType.CreateForeignKey2(assetAttributeChoice, eavAttribute);
            AssetAttributeChoiceEntityType.CreateForeignKey3(assetAttributeChoice, attributeChoice);

            // The contract value type keys to assetAttribute, so a row here can only point at an
            // eavAttribute that is an asset attribute.
            AssetAttributeContractEntityType.CreateForeignKey1(assetAttributeContract, assetAttribute);
            AssetAttributeContractEntityType.CreateForeignKey2(assetAttributeContract, contract);

            AssetAttributeDatetimeEntityType.CreateForeignKey1(assetAttributeDatetime, asset);
            AssetAttributeDatetimeEntityType.CreateForeignKey2(assetAttributeDatetime, eavAttribute);

            AssetAttributeDoubleEntityType.CreateForeignKey1(assetAttributeDouble, asset);
            AssetAttributeDoubleEntityType.CreateForeignKey2(assetAttributeDouble, eavAttribute);

            AssetAttributeLongEntityType.CreateForeignKey1(assetAttributeLong, asset);
            AssetAttributeLongEntityType.CreateForeignKey2(assetAttributeLong, eavAttribute);

            AssetAttributeStringEntityType.CreateForeignKey1(assetAttributeString, asset);
            AssetAttributeStringEntityType.CreateForeignKey2(assetAttributeString, eavAttribute);

            // assetConditionCode keys to two users and to both other condition-code types. Those
            // two each key only to users.
            AssetConditionCodeEntityType.CreateForeignKey1(assetConditionCode, user);
            AssetConditionCodeEntityType.CreateForeignKey2(assetConditionCode, disposalConditionCode);
            AssetConditionCodeEntityType.CreateForeignKey3(assetConditionCode, supplyConditionCode);
            AssetConditionCodeEntityType.CreateForeignKey4(assetConditionCode, user);

            // assetContract pairs asset and contract. The history version adds two separate keys
            // to assetUpdate.
            AssetContractEntityType.CreateForeignKey1(assetContract, asset);
            AssetContractEntityType.CreateForeignKey2(assetContract, contract);

            AssetContractHistoryEntityType.CreateForeignKey1(assetContractHistory, asset);
            AssetContractHistoryEntityType.CreateForeignKey2(assetContractHistory, contract);
            AssetContractHistoryEntityType.CreateForeignKey3(assetContractHistory, assetUpdate);
            AssetContractHistoryEntityType.CreateForeignKey4(assetContractHistory, assetUpdate);

            // assetHistory repeats asset's twelve principals in the same order, with asset's
            // self-key turned into key 11 to asset. It adds a leading key to asset and a self-key
            // at position 12, for fourteen in total.
            AssetHistoryEntityType.CreateForeignKey1(assetHistory, asset);
            AssetHistoryEntityType.CreateForeignKey2(assetHistory, user);
            AssetHistoryEntityType.CreateForeignKey3(assetHistory, assetConditionCode);
            AssetHistoryEntityType.CreateForeignKey4(assetHistory, user);
            AssetHistoryEntityType.CreateForeignKey5(assetHistory, user);
            AssetHistoryEntityType.CreateForeignKey6(assetHistory, assetStateUpdateRecord);
            AssetHistoryEntityType.CreateForeignKey7(assetHistory, assetUpdate);
            AssetHistoryEntityType.CreateForeignKey8(assetHistory, location);
            AssetHistoryEntityType.CreateForeignKey9(assetHistory, assetModel);
            AssetHistoryEntityType.CreateForeignKey10(assetHistory, organization);
            AssetHistoryEntityType.CreateForeignKey11(assetHistory, asset);
            AssetHistoryEntityType.CreateForeignKey12(assetHistory, assetHistory);
            AssetHistoryEntityType.CreateForeignKey13(assetHistory, assetState);
            AssetHistoryEntityType.CreateForeignKey14(assetHistory, user);

            // journal keys to assetHistory and user. The lease0, purchase0 and warranty0
            // satellites then follow the same pattern as their asset twins.
            JournalEntityType.CreateForeignKey1(journal, assetHistory);
            JournalEntityType.CreateForeignKey2(journal, user);

            Lease0EntityType.CreateForeignKey1(lease0, assetHistory);
            Lease0EntityType.CreateForeignKey2(lease0, organization);

            Price2EntityType.CreateForeignKey1(price2, lease0);

            MaterializedPath0EntityType.CreateForeignKey1(materializedPath0, assetHistory);

            Purchase0EntityType.CreateForeignKey1(purchase0, assetHistory);
            Purchase0EntityType.CreateForeignKey2(purchase0, organization);

            Price3EntityType.CreateForeignKey1(price3, purchase0);

            Warranty0EntityType.CreateForeignKey1(warranty0, assetHistory);
            Warranty0EntityType.CreateForeignKey2(warranty0, organization);

            Price4EntityType.CreateForeignKey1(price4, warranty0);

            // The history value keys put eavAttribute first and assetHistory second. Choice adds
            // attributeChoice third.
            AssetHistoryChoiceEntityType.CreateForeignKey1(assetHistoryChoice, eavAttribute);
            AssetHistoryChoiceEntityType.CreateForeignKey2(assetHistoryChoice, assetHistory);
            AssetHistoryChoiceEntityType.CreateForeignKey3(assetHistoryChoice, attributeChoice);

            AssetHistoryDatetimeEntityType.CreateForeignKey1(assetHistoryDatetime, eavAttribute);
            AssetHistoryDatetimeEntityType.CreateForeignKey2(assetHistoryDatetime, assetHistory);

            AssetHistoryDoubleEntityType.CreateForeignKey1(assetHistoryDouble, eavAttribute);
            AssetHistoryDoubleEntityType.CreateForeignKey2(assetHistoryDouble, assetHistory);

            AssetHistoryLongEntityType.CreateForeignKey1(assetHistoryLong, eavAttribute);
            AssetHistoryLongEntityType.CreateForeignKey2(assetHistoryLong, assetHistory);

            AssetHistoryStringEntityType.CreateForeignKey1(assetHistoryString, eavAttribute);
            AssetHistoryStringEntityType.CreateForeignKey2(assetHistoryString, assetHistory);

            // assetIssue keys to asset, assetModel, two organizations, assetType, user, device,
            // deviceIssue, deviceType, location, assetIssueJobLog, problemCause, resolution,
            // contract, sR and wT. That is sixteen in all.
            AssetIssueEntityType.CreateForeignKey1(assetIssue, asset);
            AssetIssueEntityType.CreateForeignKey2(assetIssue, assetModel);
            AssetIssueEntityType.CreateForeignKey3(assetIssue, organization);
            AssetIssueEntityType.CreateForeignKey4(assetIssue, organization);
            AssetIssueEntityType.CreateForeignKey5(assetIssue, assetType);
            AssetIssueEntityType.CreateForeignKey6(assetIssue, user);
            AssetIssueEntityType.CreateForeignKey7(assetIssue, device);
            AssetIssueEntityType.CreateForeignKey8(assetIssue, deviceIssue);
            AssetIssueEntityType.CreateForeignKey9(assetIssue, deviceType);
            AssetIssueEntityType.CreateForeignKey10(assetIssue, location);
            AssetIssueEntityType.CreateForeignKey11(assetIssue, assetIssueJobLog);
            AssetIssueEntityType.CreateForeignKey12(assetIssue, problemCause);
            AssetIssueEntityType.CreateForeignKey13(assetIssue, resolution);
            AssetIssueEntityType.CreateForeignKey14(assetIssue, contract);
            AssetIssueEntityType.CreateForeignKey15(assetIssue, sR);
            AssetIssueEntityType.CreateForeignKey16(assetIssue, wT);

            // The job log keys twice to user. Its entity type and the issue symptom type key to
            // the log or the issue as shown.
            AssetIssueJobLogEntityType.CreateForeignKey1(assetIssueJobLog, user);
            AssetIssueJobLogEntityType.CreateForeignKey2(assetIssueJobLog, user);

            AssetIssueJobLogEntityEntityType.CreateForeignKey1(assetIssueJobLogEntity, assetIssueJobLog);

            AssetIssueSymptomEntityType.CreateForeignKey1(assetIssueSymptom, assetIssue);
            AssetIssueSymptomEntityType.CreateForeignKey2(assetIssueSymptom, symptom);

            // assetModel keys to two users, organization and assetType. Its six satellites each
            // get one key to assetModel below.
            AssetModelEntityType.CreateForeignKey1(assetModel, user);
            AssetModelEntityType.CreateForeignKey2(assetModel, organization);
            AssetModelEntityType.CreateForeignKey3(assetModel, assetType);
            AssetModelEntityType.CreateForeignKey4(assetModel, user);

            Price5EntityType.CreateForeignKey1(price5, assetModel);

            Price6EntityType.CreateForeignKey1(price6, assetModel);

            DimensionsEntityType.CreateForeignKey1(dimensions, assetModel);

            WeightEntityType.CreateForeignKey1(weight, assetModel);

            Dimensions0EntityType.CreateForeignKey1(dimensions0, assetModel);

            Weight0EntityType.CreateForeignKey1(weight0, assetModel);

            // The assetModel value types put assetModel first, following the asset value pattern.
            AssetModelAttributeChoiceEntityType.CreateForeignKey1(assetModelAttributeChoice, assetModel);
            AssetModelAttributeChoiceEntityType.CreateForeignKey2(assetModelAttributeChoice, eavAttribute);
            AssetModelAttributeChoiceEntityType.CreateForeignKey3(assetModelAttributeChoice, attributeChoice);

            AssetModelAttributeDatetimeEntityType.CreateForeignKey1(assetModelAttributeDatetime, assetModel);
            AssetModelAttributeDatetimeEntityType.CreateForeignKey2(assetModelAttributeDatetime, eavAttribute);

            AssetModelAttributeDoubleEntityType.CreateForeignKey1(assetModelAttributeDouble, assetModel);
            AssetModelAttributeDoubleEntityType.CreateForeignKey2(assetModelAttributeDouble, eavAttribute);

            AssetModelAttributeLongEntityType.CreateForeignKey1(assetModelAttributeLong, assetModel);
            AssetModelAttributeLongEntityType.CreateForeignKey2(assetModelAttributeLong, eavAttribute);

            AssetModelAttributeStringEntityType.CreateForeignKey1(assetModelAttributeString, assetModel);
            AssetModelAttributeStringEntityType.CreateForeignKey2(assetModelAttributeString, eavAttribute);

            // The setting types each get a single key to instanceSetting.
            AssetSettingEntityType.CreateForeignKey1(assetSetting, instanceSetting);

            // assetType keys to budgetCategory, to the derived assetCategory and to two users.
            // budgetItem and assetIssue also key to assetType.
            AssetTypeEntityType.CreateForeignKey1(assetType, budgetCategory);
            AssetTypeEntityType.CreateForeignKey2(assetType, assetCategory);
            AssetTypeEntityType.CreateForeignKey3(assetType, user);
            AssetTypeEntityType.CreateForeignKey4(assetType, user);

            // The type-attribute rows here list the owner first. deviceTypeAttribute and
            // locationTypeAttribute list the same principals with their owner last.
            AssetTypeAttributeEntityType.CreateForeignKey1(assetTypeAttribute, assetType);
            AssetTypeAttributeEntityType.CreateForeignKey2(assetTypeAttribute, assetAttribute);
            AssetTypeAttributeEntityType.CreateForeignKey3(assetTypeAttribute, attributeChoice);
            AssetTypeAttributeEntityType.CreateForeignKey4(assetTypeAttribute, fileMetaData);

            // The state-behavior keys target entityState, the base, so any state subtype can be
            // the principal.
            AssetTypeAttributeStateBehaviorEntityType.CreateForeignKey1(assetTypeAttributeStateBehavior, assetTypeAttribute);
            AssetTypeAttributeStateBehaviorEntityType.CreateForeignKey2(assetTypeAttributeStateBehavior, entityState);

            // attributeChoice's only key goes to eavAttribute. The filter's two keys both go to
            // attributeChoice.
            AttributeChoiceEntityType.CreateForeignKey1(attributeChoice, eavAttribute);

            AttributeChoiceFilterEntityType.CreateForeignKey1(attributeChoiceFilter, attributeChoice);
            AttributeChoiceFilterEntityType.CreateForeignKey2(attributeChoiceFilter, attributeChoice);

            // authenticationProviderProperty keys only to authenticationProvider.
            AuthenticationProviderPropertyEntityType.CreateForeignKey1(authenticationProviderProperty, authenticationProvider);

            // autoProcessor keys twice to user. These keys are inherited by sRProcessor.
            AutoProcessorEntityType.CreateForeignKey1(autoProcessor, user);
            AutoProcessorEntityType.CreateForeignKey2(autoProcessor, user);

            // benchmarkTime keys only to sR.
            BenchmarkTimeEntityType.CreateForeignKey1(benchmarkTime, sR);

            // billOfMaterial keys to user, sR and user. The following address, item and price7
            // keys build its one-level-deep satellites.
            BillOfMaterialEntityType.CreateForeignKey1(billOfMaterial, user);
            BillOfMaterialEntityType.CreateForeignKey2(billOfMaterial, sR);
            BillOfMaterialEntityType.CreateForeignKey3(billOfMaterial, user);

            AddressEntityType.CreateForeignKey1(address, billOfMaterial);

            BillOfMaterialItemEntityType.CreateForeignKey1(billOfMaterialItem, billOfMaterial);
            BillOfMaterialItemEntityType.CreateForeignKey2(billOfMaterialItem, organization);
            BillOfMaterialItemEntityType.CreateForeignKey3(billOfMaterialItem, assetModel);

            Price7EntityType.CreateForeignKey1(price7, billOfMaterialItem);

            // billableLabor keys to laborCategory and the derived immsEntityUpdate. price8 keys to
            // billableLabor.
            BillableLaborEntityType.CreateForeignKey1(billableLabor, laborCategory);
            BillableLaborEntityType.CreateForeignKey2(billableLabor, immsEntityUpdate);

            Price8EntityType.CreateForeignKey1(price8, billableLabor);

            // The budget keys come next, with budgetItem's seven keys the largest set. price9 keys
            // to budgetItem.
            BudgetEntityType.CreateForeignKey1(budget, contract);
            BudgetEntityType.CreateForeignKey2(budget, user);
            BudgetEntityType.CreateForeignKey3(budget, device);
            BudgetEntityType.CreateForeignKey4(budget, user);

            BudgetCategoryEntityType.CreateForeignKey1(budgetCategory, user);
            BudgetCategoryEntityType.CreateForeignKey2(budgetCategory, user);

            BudgetItemEntityType.CreateForeignKey1(budgetItem, assetModel);
            BudgetItemEntityType.CreateForeignKey2(budgetItem, assetType);
            BudgetItemEntityType.CreateForeignKey3(budgetItem, budgetCategory);
            BudgetItemEntityType.CreateForeignKey4(budgetItem, budget);
            BudgetItemEntityType.CreateForeignKey5(budgetItem, user);
            BudgetItemEntityType.CreateForeignKey6(budgetItem, device);
            BudgetItemEntityType.CreateForeignKey7(budgetItem, user);

            Price9EntityType.CreateForeignKey1(price9, budgetItem);

            // choiceSetValue keys only to choiceSet.
            ChoiceSetValueEntityType.CreateForeignKey1(choiceSetValue, choiceSet);

            // compliance keys only to deviceCompositionCompliance, which in turn keys to device.
            ComplianceEntityType.CreateForeignKey1(compliance, deviceCompositionCompliance);

            // contactVerification's two keys are inherited by both verification subtypes.
            ContactVerificationEntityType.CreateForeignKey1(contactVerification, person);
            ContactVerificationEntityType.CreateForeignKey2(contactVerification, pointOfContact);

            // contract has ten keys. There are three to organization and three to user, plus one
            // each to workCalendar, sRCategory, jobNumber and the derived invoiceStateMachine.
            ContractEntityType.CreateForeignKey1(contract, workCalendar);
            ContractEntityType.CreateForeignKey2(contract, organization);
            ContractEntityType.CreateForeignKey3(contract, organization);
            ContractEntityType.CreateForeignKey4(contract, user);
            ContractEntityType.CreateForeignKey5(contract, organization);
            ContractEntityType.CreateForeignKey6(contract, sRCategory);
            ContractEntityType.CreateForeignKey7(contract, jobNumber);
            ContractEntityType.CreateForeignKey8(contract, invoiceStateMachine);
            ContractEntityType.CreateForeignKey9(contract, user);
            ContractEntityType.CreateForeignKey10(contract, user);

            // The contract satellites put contract first. contractLocation adds jobNumber and
            // location.
            ContractDefaultAssigneeEntityType.CreateForeignKey1(contractDefaultAssignee, contract);
            ContractDefaultAssigneeEntityType.CreateForeignKey2(contractDefaultAssignee, user);

            ContractFormTemplateEntityType.CreateForeignKey1(contractFormTemplate, contract);
            ContractFormTemplateEntityType.CreateForeignKey2(contractFormTemplate, fileMetaData);

            ContractJobNumberEntityType.CreateForeignKey1(contractJobNumber, contract);
            ContractJobNumberEntityType.CreateForeignKey2(contractJobNumber, jobNumber);

            ContractLocationEntityType.CreateForeignKey1(contractLocation, contract);
            ContractLocationEntityType.CreateForeignKey2(contractLocation, jobNumber);
            ContractLocationEntityType.CreateForeignKey3(contractLocation, location);

            ContractPrintoutTemplateEntityType.CreateForeignKey1(contractPrintoutTemplate, contract);
            ContractPrintoutTemplateEntityType.CreateForeignKey2(contractPrintoutTemplate, fileMetaData);

            ContractSRTemplateEntityType.CreateForeignKey1(contractSRTemplate, contract);

            // contractTemplateJob keys twice to user. contractTemplateLink keys twice to contract.
            ContractTemplateJobEntityType.CreateForeignKey1(contractTemplateJob, user);
            ContractTemplateJobEntityType.CreateForeignKey2(contractTemplateJob, user);

            ContractTemplateLinkEntityType.CreateForeignKey1(contractTemplateLink, contract);
            ContractTemplateLinkEntityType.CreateForeignKey2(contractTemplateLink, contract);

            ContractWorkFormEntityType.CreateForeignKey1(contractWorkForm, contract);
            ContractWorkFormEntityType.CreateForeignKey2(contractWorkForm, workForm);

            // These two keys give a chain from user through currentGeolocation to geolocation.
            CurrentGeolocationEntityType.CreateForeignKey1(currentGeolocation, user);

            GeolocationEntityType.CreateForeignKey1(geolocation, currentGeolocation);

            // The lead-time profile keys twice to user. Its rule keys to deviceState, the profile
            // and deviceState again.
            DefaultLeadTimeProfileEntityType.CreateForeignKey1(defaultLeadTimeProfile, user);
            DefaultLeadTimeProfileEntityType.CreateForeignKey2(defaultLeadTimeProfile, user);

            DefaultLeadTimeProfileRuleEntityType.CreateForeignKey1(defaultLeadTimeProfileRule, deviceState);
            DefaultLeadTimeProfileRuleEntityType.CreateForeignKey2(defaultLeadTimeProfileRule, defaultLeadTimeProfile);
            DefaultLeadTimeProfileRuleEntityType.CreateForeignKey3(defaultLeadTimeProfileRule, deviceState);

            DefaultLeadTimeProfileRuleDeviceTypeEntityType.CreateForeignKey1(defaultLeadTimeProfileRuleDeviceType, deviceType);
            DefaultLeadTimeProfileRuleDeviceTypeEntityType.CreateForeignKey2(defaultLeadTimeProfileRuleDeviceType, defaultLeadTimeProfileRule);

            // deletedSR keys to contract and user. deletedTask keys to user, workForm and
            // taskTemplate, and its two subtypes add more keys later.
            DeletedSREntityType.CreateForeignKey1(deletedSR, contract);
            DeletedSREntityType.CreateForeignKey2(deletedSR, user);

            DeletedTaskEntityType.CreateForeignKey1(deletedTask, user);
            DeletedTaskEntityType.CreateForeignKey2(deletedTask, workForm);
            DeletedTaskEntityType.CreateForeignKey3(deletedTask, taskTemplate);

            // deploymentHistory keys to asset and device. Both data types then key to it, to sR
            // and to wT, in identical order.
            DeploymentHistoryEntityType.CreateForeignKey1(deploymentHistory, asset);
            DeploymentHistoryEntityType.CreateForeignKey2(deploymentHistory, device);

            DeploymentDataEntityType.CreateForeignKey1(deploymentData, deploymentHistory);
            DeploymentDataEntityType.CreateForeignKey2(deploymentData, sR);
            DeploymentDataEntityType.CreateForeignKey3(deploymentData, wT);

            DeploymentData0EntityType.CreateForeignKey1(deploymentData0, deploymentHistory);
            DeploymentData0EntityType.CreateForeignKey2(deploymentData0, sR);
            DeploymentData0EntityType.CreateForeignKey3(deploymentData0, wT);

            // The design connector rule keys to the profile and deviceType. The rule attribute
            // keys to the rule, and the profile keys twice to user.
            DesignConnectorElementRuleEntityType.CreateForeignKey1(designConnectorElementRule, designConnectorProfile);
            DesignConnectorElementRuleEntityType.CreateForeignKey2(designConnectorElementRule, deviceType);

            DesignConnectorElementRuleAttributeEntityType.CreateForeignKey1(designConnectorElementRuleAttribute, designConnectorElementRule);

            DesignConnectorProfileEntityType.CreateForeignKey1(designConnectorProfile, user);
            DesignConnectorProfileEntityType.CreateForeignKey2(designConnectorProfile, user);

            // device has twelve keys: asset, user, deviceStateUpdateRecord, deviceUpdate,
            // contract, defaultLeadTimeProfile, location, itself, deviceState,
            // assemblyTemplateElement, deviceType and user.
            DeviceEntityType.CreateForeignKey1(device, asset);
            DeviceEntityType.CreateForeignKey2(device, user);
            DeviceEntityType.CreateForeignKey3(device, deviceStateUpdateRecord);
            DeviceEntityType.CreateForeignKey4(device, deviceUpdate);
            DeviceEntityType.CreateForeignKey5(device, contract);
            DeviceEntityType.CreateForeignKey6(device, defaultLeadTimeProfile);
            DeviceEntityType.CreateForeignKey7(device, location);
            DeviceEntityType.CreateForeignKey8(device, device);
            DeviceEntityType.CreateForeignKey9(device, deviceState);
            DeviceEntityType.CreateForeignKey10(device, assemblyTemplateElement);
            DeviceEntityType.CreateForeignKey11(device, deviceType);
            DeviceEntityType.CreateForeignKey12(device, user);

            // materializedPath1 keys only to device.
            MaterializedPath1EntityType.CreateForeignKey1(materializedPath1, device);

            // This job takes two user keys then a device key. deviceComplianceJob and
            // deviceInheritedEavJob repeat the same shape.
            DeviceAssetComplianceJobEntityType.CreateForeignKey1(deviceAssetComplianceJob, user);
            DeviceAssetComplianceJobEntityType.CreateForeignKey2(deviceAssetComplianceJob, user);
            DeviceAssetComplianceJobEntityType.CreateForeignKey3(deviceAssetComplianceJob, device);

            // The device value keys put eavAttribute first and device second.
            DeviceAttributeChoiceEntityType.CreateForeignKey1(deviceAttributeChoice, eavAttribute);
            DeviceAttributeChoiceEntityType.CreateForeignKey2(deviceAttributeChoice, device);
            DeviceAttributeChoiceEntityType.CreateForeignKey3(deviceAttributeChoice, attributeChoice);

            // The condition-choice, location-choice and location-type rows key to the derived
            // deviceAttribute type. The first two also key to attributeChoice, and the
            // location-type row keys to locationType.
            DeviceAttributeConditionChoiceEntityType.CreateForeignKey1(deviceAttributeConditionChoice, deviceAttribute);
            DeviceAttributeConditionChoiceEntityType.CreateForeignKey2(deviceAttributeConditionChoice, attributeChoice);

            DeviceAttributeContractEntityType.CreateForeignKey1(deviceAttributeContract, deviceAttribute);
            DeviceAttributeContractEntityType.CreateForeignKey2(deviceAttributeContract, contract);

            DeviceAttributeDatetimeEntityType.CreateForeignKey1(deviceAttributeDatetime, eavAttribute);
            DeviceAttributeDatetimeEntityType.CreateForeignKey2(deviceAttributeDatetime, device);

            DeviceAttributeDoubleEntityType.CreateForeignKey1(deviceAttributeDouble, eavAttribute);
            DeviceAttributeDoubleEntityType.CreateForeignKey2(deviceAttributeDouble, device);

            DeviceAttributeLocationChoiceEntityType.CreateForeignKey1(deviceAttributeLocationChoice, deviceAttribute);
            DeviceAttributeLocationChoiceEntityType.CreateForeignKey2(deviceAttributeLocationChoice, attributeChoice);

            DeviceAttributeLocationTypeEntityType.CreateForeignKey1(deviceAttributeLocationType, deviceAttribute);
            DeviceAttributeLocationTypeEntityType.CreateForeignKey2(deviceAttributeLocationType, locationType);

            DeviceAttributeLongEntityType.CreateForeignKey1(deviceAttributeLong, eavAttribute);
            DeviceAttributeLongEntityType.CreateForeignKey2(deviceAttributeLong, device);

            DeviceAttributeStringEntityType.CreateForeignKey1(deviceAttributeString, eavAttribute);
            DeviceAttributeStringEntityType.CreateForeignKey2(deviceAttributeString, device);

            // deviceBorderColor keys only to device.
            DeviceBorderColorEntityType.CreateForeignKey1(deviceBorderColor, device);

            // The bulk transition job keys to two users and deviceState.
            DeviceBulkTransitionJobEntityType.CreateForeignKey1(deviceBulkTransitionJob, user);
            DeviceBulkTransitionJobEntityType.CreateForeignKey2(deviceBulkTransitionJob, user);
            DeviceBulkTransitionJobEntityType.CreateForeignKey3(deviceBulkTransitionJob, deviceState);

            DeviceComplianceJobEntityType.CreateForeignKey1(deviceComplianceJob, user);
            DeviceComplianceJobEntityType.CreateForeignKey2(deviceComplianceJob, user);
            DeviceComplianceJobEntityType.CreateForeignKey3(deviceComplianceJob, device);

            // deviceCompositionCompliance keys to device. deviceConnection holds two keys to
            // device, and deviceContract pairs contract and device.
            DeviceCompositionComplianceEntityType.CreateForeignKey1(deviceCompositionCompliance, device);

            DeviceConnectionEntityType.CreateForeignKey1(deviceConnection, device);
            DeviceConnectionEntityType.CreateForeignKey2(deviceConnection, device);

            DeviceContractEntityType.CreateForeignKey1(deviceContract, contract);
            DeviceContractEntityType.CreateForeignKey2(deviceContract, device);

            // deviceHistory repeats device's twelve principals in order, inserting a key to device
            // third and a self-key tenth. That gives fourteen keys.
            DeviceHistoryEntityType.CreateForeignKey1(deviceHistory, asset);
            DeviceHistoryEntityType.CreateForeignKey2(deviceHistory, user);
            DeviceHistoryEntityType.CreateForeignKey3(deviceHistory, device);
            DeviceHistoryEntityType.CreateForeignKey4(deviceHistory, deviceStateUpdateRecord);
            DeviceHistoryEntityType.CreateForeignKey5(deviceHistory, deviceUpdate);
            DeviceHistoryEntityType.CreateForeignKey6(deviceHistory, contract);
            DeviceHistoryEntityType.CreateForeignKey7(deviceHistory, defaultLeadTimeProfile);
            DeviceHistoryEntityType.CreateForeignKey8(deviceHistory, location);
            DeviceHistoryEntityType.CreateForeignKey9(deviceHistory, device);
            DeviceHistoryEntityType.CreateForeignKey10(deviceHistory, deviceHistory);
            DeviceHistoryEntityType.CreateForeignKey11(deviceHistory, deviceState);
            DeviceHistoryEntityType.CreateForeignKey12(deviceHistory, assemblyTemplateElement);
            DeviceHistoryEntityType.CreateForeignKey13(deviceHistory, deviceType);
            DeviceHistoryEntityType.CreateForeignKey14(deviceHistory, user);

            // journal0 and materializedPath2 key to deviceHistory, like their asset counterparts
            // key to assetHistory.
            Journal0EntityType.CreateForeignKey1(journal0, deviceHistory);
            Journal0EntityType.CreateForeignKey2(journal0, user);

            MaterializedPath2EntityType.CreateForeignKey1(materializedPath2, deviceHistory);

            // The deviceHistory value keys put eavAttribute first.
            DeviceHistoryChoiceEntityType.CreateForeignKey1(deviceHistoryChoice, eavAttribute);
            DeviceHistoryChoiceEntityType.CreateForeignKey2(deviceHistoryChoice, deviceHistory);
            DeviceHistoryChoiceEntityType.CreateForeignKey3(deviceHistoryChoice, attributeChoice);

            DeviceHistoryDatetimeEntityType.CreateForeignKey1(deviceHistoryDatetime, eavAttribute);
            DeviceHistoryDatetimeEntityType.CreateForeignKey2(deviceHistoryDatetime, deviceHistory);

            DeviceHistoryDoubleEntityType.CreateForeignKey1(deviceHistoryDouble, eavAttribute);
            DeviceHistoryDoubleEntityType.CreateForeignKey2(deviceHistoryDouble, deviceHistory);

            DeviceHistoryLongEntityType.CreateForeignKey1(deviceHistoryLong, eavAttribute);
            DeviceHistoryLongEntityType.CreateForeignKey2(deviceHistoryLong, deviceHistory);

            DeviceHistoryStringEntityType.CreateForeignKey1(deviceHistoryString, eavAttribute);
            DeviceHistoryStringEntityType.CreateForeignKey2(deviceHistoryString, deviceHistory);

            // deviceIncompliance's key to device is inherited by deviceFieldFormulaIncompliance.
            DeviceIncomplianceEntityType.CreateForeignKey1(deviceIncompliance, device);

            // deviceInheritedEavJob follows the two-user, then device, job pattern.
            DeviceInheritedEavJobEntityType.CreateForeignKey1(deviceInheritedEavJob, user);
            DeviceInheritedEavJobEntityType.CreateForeignKey2(deviceInheritedEavJob, user);
            DeviceInheritedEavJobEntityType.CreateForeignKey3(deviceInheritedEavJob, device);

            // deviceIssue keys to asset, problemCause, device, location, resolution, deviceState
            // and sR. The same order recurs in initialDeviceIssue with deviceIssue inserted
            // fourth.
            DeviceIssueEntityType.CreateForeignKey1(deviceIssue, asset);
            DeviceIssueEntityType.CreateForeignKey2(deviceIssue, problemCause);
            DeviceIssueEntityType.CreateForeignKey3(deviceIssue, device);
            DeviceIssueEntityType.CreateForeignKey4(deviceIssue, location);
            DeviceIssueEntityType.CreateForeignKey5(deviceIssue, resolution);
            DeviceIssueEntityType.CreateForeignKey6(deviceIssue, deviceState);
            DeviceIssueEntityType.CreateForeignKey7(deviceIssue, sR);

            // deviceLink holds seven separate keys to device, plus one each to deviceLinkUpdate,
            // assemblyTemplateElement and deviceLinkType. deviceLinkUpdate keys back to
            // deviceLink.
            DeviceLinkEntityType.CreateForeignKey1(deviceLink, device);
            DeviceLinkEntityType.CreateForeignKey2(deviceLink, device);
            DeviceLinkEntityType.CreateForeignKey3(deviceLink, device);
            DeviceLinkEntityType.CreateForeignKey4(deviceLink, deviceLinkUpdate);
            DeviceLinkEntityType.CreateForeignKey5(deviceLink, device);
            DeviceLinkEntityType.CreateForeignKey6(deviceLink, assemblyTemplateElement);
            DeviceLinkEntityType.CreateForeignKey7(deviceLink, device);
            DeviceLinkEntityType.CreateForeignKey8(deviceLink, device);
            DeviceLinkEntityType.CreateForeignKey9(deviceLink, device);
            DeviceLinkEntityType.CreateForeignKey10(deviceLink, deviceLinkType);

            // deviceLinkType keys twice to user. Its device-type link keys to deviceType,
            // deviceLinkType and deviceType again.
            DeviceLinkTypeEntityType.CreateForeignKey1(deviceLinkType, user);
            DeviceLinkTypeEntityType.CreateForeignKey2(deviceLinkType, user);

            DeviceLinkTypeDeviceTypeEntityType.CreateForeignKey1(deviceLinkTypeDeviceType, deviceType);
            DeviceLinkTypeDeviceTypeEntityType.CreateForeignKey2(deviceLinkTypeDeviceType, deviceLinkType);
            DeviceLinkTypeDeviceTypeEntityType.CreateForeignKey3(deviceLinkTypeDeviceType, deviceType);

            // devicePlannedDateGeneratorJob keys only to users.
            DevicePlannedDateGeneratorJobEntityType.CreateForeignKey1(devicePlannedDateGeneratorJob, user);
            DevicePlannedDateGeneratorJobEntityType.CreateForeignKey2(devicePlannedDateGeneratorJob, user);

            DeviceSettingEntityType.CreateForeignKey1(deviceSetting, instanceSetting);

            // deviceStateDependency holds two keys to deviceStateMachine and two to deviceState,
            // interleaved.
            DeviceStateDependencyEntityType.CreateForeignKey1(deviceStateDependency, deviceStateMachine);
            DeviceStateDependencyEntityType.CreateForeignKey2(deviceStateDependency, deviceState);
            DeviceStateDependencyEntityType.CreateForeignKey3(deviceStateDependency, deviceStateMachine);
            DeviceStateDependencyEntityType.CreateForeignKey4(deviceStateDependency, deviceState);

            // The state-machine link pairs deviceStateMachine and deviceState.
            DeviceStateDeviceStateMachineLinkEntityType.CreateForeignKey1(deviceStateDeviceStateMachineLink, deviceStateMachine);
            DeviceStateDeviceStateMachineLinkEntityType.CreateForeignKey2(deviceStateDeviceStateMachineLink, deviceState);

            // These link types key to the derived deviceTaskSetTemplate and deviceTaskTemplate,
            // both fourth-level subtypes. The template link also keys to workForm.
            DeviceTaskSetTemplateDeviceTypeEntityType.CreateForeignKey1(deviceTaskSetTemplateDeviceType, deviceTaskSetTemplate);
            DeviceTaskSetTemplateDeviceTypeEntityType.CreateForeignKey2(deviceTaskSetTemplateDeviceType, deviceType);

            DeviceTaskTemplateDeviceTypeEntityType.CreateForeignKey1(deviceTaskTemplateDeviceType, deviceTaskTemplate);
            DeviceTaskTemplateDeviceTypeEntityType.CreateForeignKey2(deviceTaskTemplateDeviceType, deviceType);
            DeviceTaskTemplateDeviceTypeEntityType.CreateForeignKey3(deviceTaskTemplateDeviceType, workForm);

            // deviceType keys to user, assemblyTemplate, deviceStateMachine and user.
            DeviceTypeEntityType.CreateForeignKey1(deviceType, user);
            DeviceTypeEntityType.CreateForeignKey2(deviceType, assemblyTemplate);
            DeviceTypeEntityType.CreateForeignKey3(deviceType, deviceStateMachine);
            DeviceTypeEntityType.CreateForeignKey4(deviceType, user);

            // The allowed-connection type holds two keys to deviceType.
            DeviceTypeAllowedConnectionEntityType.CreateForeignKey1(deviceTypeAllowedConnection, deviceType);
            DeviceTypeAllowedConnectionEntityType.CreateForeignKey2(deviceTypeAllowedConnection, deviceType);

            // deviceTypeAttribute lists its owner deviceType last, after deviceAttribute,
            // attributeChoice and fileMetaData.
            DeviceTypeAttributeEntityType.CreateForeignKey1(deviceTypeAttribute, deviceAttribute);
            DeviceTypeAttributeEntityType.CreateForeignKey2(deviceTypeAttribute, attributeChoice);
            DeviceTypeAttributeEntityType.CreateForeignKey3(deviceTypeAttribute, fileMetaData);
            DeviceTypeAttributeEntityType.CreateForeignKey4(deviceTypeAttribute, deviceType);

            // The device type state behavior keys to entityState, the base type.
            DeviceTypeAttributeStateBehaviorEntityType.CreateForeignKey1(deviceTypeAttributeStateBehavior, deviceTypeAttribute);
            DeviceTypeAttributeStateBehaviorEntityType.CreateForeignKey2(deviceTypeAttributeStateBehavior, entityState);

            // This job keys to assetModel and two users.
            DevicesAssetModelBoundValuesJobEntityType.CreateForeignKey1(devicesAssetModelBoundValuesJob, assetModel);
            DevicesAssetModelBoundValuesJobEntityType.CreateForeignKey2(devicesAssetModelBoundValuesJob, user);
            DevicesAssetModelBoundValuesJobEntityType.CreateForeignKey3(devicesAssetModelBoundValuesJob, user);

            // disposalConditionCode keys twice to user.
            DisposalConditionCodeEntityType.CreateForeignKey1(disposalConditionCode, user);
            DisposalConditionCodeEntityType.CreateForeignKey2(disposalConditionCode, user);

            // drawing has six keys: drawingCategory, user, drawingSet, fileMetaData, location and
            // user.
            DrawingEntityType.CreateForeignKey1(drawing, drawingCategory);
            DrawingEntityType.CreateForeignKey2(drawing, user);
            DrawingEntityType.CreateForeignKey3(drawing, drawingSet);
            DrawingEntityType.CreateForeignKey4(drawing, fileMetaData);
            DrawingEntityType.CreateForeignKey5(drawing, location);
            DrawingEntityType.CreateForeignKey6(drawing, user);

            // The drawing satellites each key to drawing. drawingAssembly also keys to device, and
            // sR keys to drawingPin.
            DrawingAssemblyEntityType.CreateForeignKey1(drawingAssembly, device);
            DrawingAssemblyEntityType.CreateForeignKey2(drawingAssembly, drawing);

            DrawingDesignatorEntityType.CreateForeignKey1(drawingDesignator, drawing);

            DrawingDeviceNameEntityType.CreateForeignKey1(drawingDeviceName, drawing);

            DrawingPinEntityType.CreateForeignKey1(drawingPin, drawing);

            // drawingSet keys to two users and to designConnectorProfile, location and device.
            DrawingSetEntityType.CreateForeignKey1(drawingSet, user);
            DrawingSetEntityType.CreateForeignKey2(drawingSet, designConnectorProfile);
            DrawingSetEntityType.CreateForeignKey3(drawingSet, location);
            DrawingSetEntityType.CreateForeignKey4(drawingSet, device);
            DrawingSetEntityType.CreateForeignKey5(drawingSet, user);

            // drawingSetContract pairs contract and drawingSet.
            DrawingSetContractEntityType.CreateForeignKey1(drawingSetContract, contract);
            DrawingSetContractEntityType.CreateForeignKey2(drawingSetContract, drawingSet);

            // The thumbnail keys put fileMetaData first and the owner second. eavFileThumbnail and
            // updateFileThumbnail use the same order.
            DrawingThumbnailEntityType.CreateForeignKey1(drawingThumbnail, fileMetaData);
            DrawingThumbnailEntityType.CreateForeignKey2(drawingThumbnail, drawing);

            // eavAttribute holds two self-keys, one key to attributeGroup and two to permission.
            // All five subtypes inherit them.
            EavAttributeEntityType.CreateForeignKey1(eavAttribute, eavAttribute);
            EavAttributeEntityType.CreateForeignKey2(eavAttribute, eavAttribute);
            EavAttributeEntityType.CreateForeignKey3(eavAttribute, attributeGroup);
            EavAttributeEntityType.CreateForeignKey4(eavAttribute, permission);
            EavAttributeEntityType.CreateForeignKey5(eavAttribute, permission);

            // eavFile's one key, to fileMetaData, is inherited by every eavFile subtype.
            EavFileEntityType.CreateForeignKey1(eavFile, fileMetaData);

            EavFileThumbnailEntityType.CreateForeignKey1(eavFileThumbnail, fileMetaData);
            EavFileThumbnailEntityType.CreateForeignKey2(eavFileThumbnail, eavFile);

            // entityCategory keys twice to user. entityStateMachine keys to user, entityState and
            // user.
            EntityCategoryEntityType.CreateForeignKey1(entityCategory, user);
            EntityCategoryEntityType.CreateForeignKey2(entityCategory, user);

            EntityStateMachineEntityType.CreateForeignKey1(entityStateMachine, user);
            EntityStateMachineEntityType.CreateForeignKey2(entityStateMachine, entityState);
            EntityStateMachineEntityType.CreateForeignKey3(entityStateMachine, user);

            // entityUpdate keys three times to user, once to entityUpdateGroup and once to itself.
            // Every update subtype inherits these.
            EntityUpdateEntityType.CreateForeignKey1(entityUpdate, user);
            EntityUpdateEntityType.CreateForeignKey2(entityUpdate, entityUpdateGroup);
            EntityUpdateEntityType.CreateForeignKey3(entityUpdate, user);
            EntityUpdateEntityType.CreateForeignKey4(entityUpdate, entityUpdate);
            EntityUpdateEntityType.CreateForeignKey5(entityUpdate, user);

            // feedbackSetting keys to instanceSetting. fileMetaData keys only to user.
            FeedbackSettingEntityType.CreateForeignKey1(feedbackSetting, instanceSetting);

            FileMetaDataEntityType.CreateForeignKey1(fileMetaData, user);

            FileTypeSettingEntityType.CreateForeignKey1(fileTypeSetting, instanceSetting);

            FouoSettingEntityType.CreateForeignKey1(fouoSetting, instanceSetting);

            // holiday keys only to workCalendar.
            HolidayEntityType.CreateForeignKey1(holiday, workCalendar);

            // initialDeviceIssue keys to asset, problemCause, device, deviceIssue, location,
            // resolution, deviceState and sR.
            InitialDeviceIssueEntityType.CreateForeignKey1(initialDeviceIssue, asset);
            InitialDeviceIssueEntityType.CreateForeignKey2(initialDeviceIssue, problemCause);
            InitialDeviceIssueEntityType.CreateForeignKey3(initialDeviceIssue, device);
            InitialDeviceIssueEntityType.CreateForeignKey4(initialDeviceIssue, deviceIssue);
            InitialDeviceIssueEntityType.CreateForeignKey5(initialDeviceIssue, location);
            InitialDeviceIssueEntityType.CreateForeignKey6(initialDeviceIssue, resolution);
            InitialDeviceIssueEntityType.CreateForeignKey7(initialDeviceIssue, deviceState);
            InitialDeviceIssueEntityType.CreateForeignKey8(initialDeviceIssue, sR);

            // invoice keys to user, invoiceStateUpdateRecord, invoiceUpdate, sR, invoiceState and
            // user. invoiceStateUpdateRecord keys back to invoice.
            InvoiceEntityType.CreateForeignKey1(invoice, user);
            InvoiceEntityType.CreateForeignKey2(invoice, invoiceStateUpdateRecord);
            InvoiceEntityType.CreateForeignKey3(invoice, invoiceUpdate);
            InvoiceEntityType.CreateForeignKey4(invoice, sR);
            InvoiceEntityType.CreateForeignKey5(invoice, invoiceState);
            InvoiceEntityType.CreateForeignKey6(invoice, user);

            // price10 through price16 each get one key to invoice.
            Price10EntityType.CreateForeignKey1(price10, invoice);

            Price11EntityType.CreateForeignKey1(price11, invoice);

            Price12EntityType.CreateForeignKey1(price12, invoice);

            Price13EntityType.CreateForeignKey1(price13, invoice);

            Price14EntityType.CreateForeignKey1(price14, invoice);

            Price15EntityType.CreateForeignKey1(price15, invoice);

            Price16EntityType.CreateForeignKey1(price16, invoice);

            // invoiceItem keys to invoice, and price17 and price18 key to invoiceItem.
            InvoiceItemEntityType.CreateForeignKey1(invoiceItem, invoice);

            Price17EntityType.CreateForeignKey1(price17, invoiceItem);

            Price18EntityType.CreateForeignKey1(price18, invoiceItem);

            // jobNumber keys to user, organization and user.
            JobNumberEntityType.CreateForeignKey1(jobNumber, user);
            JobNumberEntityType.CreateForeignKey2(jobNumber, organization);
            JobNumberEntityType.CreateForeignKey3(jobNumber, user);

            // laborRate keys to laborCategory and serviceTerms. price19 keys to laborRate.
            LaborRateEntityType.CreateForeignKey1(laborRate, laborCategory);
            LaborRateEntityType.CreateForeignKey2(laborRate, serviceTerms);

            Price19EntityType.CreateForeignKey1(price19, laborRate);

            // location keys to user, itself, locationType and user.
            LocationEntityType.CreateForeignKey1(location, user);
            LocationEntityType.CreateForeignKey2(location, location);
            LocationEntityType.CreateForeignKey3(location, locationType);
            LocationEntityType.CreateForeignKey4(location, user);

            // address0, geolocation0 and materializedPath3 each key only to location.
            Address0EntityType.CreateForeignKey1(address0, location);

            Geolocation0EntityType.CreateForeignKey1(geolocation0, location);

            MaterializedPath3EntityType.CreateForeignKey1(materializedPath3, location);

            // The location value keys put eavAttribute first and location second.
            LocationAttributeChoiceEntityType.CreateForeignKey1(locationAttributeChoice, eavAttribute);
            LocationAttributeChoiceEntityType.CreateForeignKey2(locationAttributeChoice, location);
            LocationAttributeChoiceEntityType.CreateForeignKey3(locationAttributeChoice, attributeChoice);

            // The contract value keys to the derived locationAttribute type, matching the asset
            // and device contract types.
            LocationAttributeContractEntityType.CreateForeignKey1(locationAttributeContract, locationAttribute);
            LocationAttributeContractEntityType.CreateForeignKey2(locationAttributeContract, contract);

            LocationAttributeDatetimeEntityType.CreateForeignKey1(locationAttributeDatetime, eavAttribute);
            LocationAttributeDatetimeEntityType.CreateForeignKey2(locationAttributeDatetime, location);

            LocationAttributeDoubleEntityType.CreateForeignKey1(locationAttributeDouble, eavAttribute);
            LocationAttributeDoubleEntityType.CreateForeignKey2(locationAttributeDouble, location);

            LocationAttributeLongEntityType.CreateForeignKey1(locationAttributeLong, eavAttribute);
            LocationAttributeLongEntityType.CreateForeignKey2(locationAttributeLong, location);

            LocationAttributeStringEntityType.CreateForeignKey1(locationAttributeString, eavAttribute);
            LocationAttributeStringEntityType.CreateForeignKey2(locationAttributeString, location);

            // locationTypeAttribute lists locationType last, after locationAttribute,
            // attributeChoice and fileMetaData.
            LocationTypeAttributeEntityType.CreateForeignKey1(locationTypeAttribute, locationAttribute);
            LocationTypeAttributeEntityType.CreateForeignKey2(locationTypeAttribute, attributeChoice);
            LocationTypeAttributeEntityType.CreateForeignKey3(locationTypeAttribute, fileMetaData);
            LocationTypeAttributeEntityType.CreateForeignKey4(locationTypeAttribute, locationType);

            // locationTypeParent holds two keys to locationType.
            LocationTypeParentEntityType.CreateForeignKey1(locationTypeParent, locationType);
            LocationTypeParentEntityType.CreateForeignKey2(locationTypeParent, locationType);

            // logicalState keys to entityState. All five logical-state subtypes inherit this key.
            LogicalStateEntityType.CreateForeignKey1(logicalState, entityState);

            // machineTransition keys to entityStateMachine, permission, entityState twice and
            // itself.
            MachineTransitionEntityType.CreateForeignKey1(machineTransition, entityStateMachine);
            MachineTransitionEntityType.CreateForeignKey2(machineTransition, permission);
            MachineTransitionEntityType.CreateForeignKey3(machineTransition, entityState);
            MachineTransitionEntityType.CreateForeignKey4(machineTransition, entityState);
            MachineTransitionEntityType.CreateForeignKey5(machineTransition, machineTransition);

            // materialUsage keys to assetModel and immsEntityUpdate. miscellaneousUsage keys only
            // to immsEntityUpdate. price20 and price21 key to these two.
            MaterialUsageEntityType.CreateForeignKey1(materialUsage, assetModel);
            MaterialUsageEntityType.CreateForeignKey2(materialUsage, immsEntityUpdate);

            Price20EntityType.CreateForeignKey1(price20, materialUsage);

            MiscellaneousUsageEntityType.CreateForeignKey1(miscellaneousUsage, immsEntityUpdate);

            Price21EntityType.CreateForeignKey1(price21, miscellaneousUsage);

            // address1 and organizationStructure key only to organization.
            // organizationPointOfContact and organizationUser add pointOfContact or user.
            Address1EntityType.CreateForeignKey1(address1, organization);

            OrganizationStructureEntityType.CreateForeignKey1(organizationStructure, organization);

            OrganizationPointOfContactEntityType.CreateForeignKey1(organizationPointOfContact, organization);
            OrganizationPointOfContactEntityType.CreateForeignKey2(organizationPointOfContact, pointOfContact);

            OrganizationRoleEntityType.CreateForeignKey1(organizationRole, organization);

            OrganizationUserEntityType.CreateForeignKey1(organizationUser, organization);
            OrganizationUserEntityType.CreateForeignKey2(organizationUser, user);

            // pMPlan keys to contract and two users. Its link types put the other principal first
            // and pMPlan second.
            PMPlanEntityType.CreateForeignKey1(pMPlan, contract);
            PMPlanEntityType.CreateForeignKey2(pMPlan, user);
            PMPlanEntityType.CreateForeignKey3(pMPlan, user);

            PMPlanDeviceEntityType.CreateForeignKey1(pMPlanDevice, device);
            PMPlanDeviceEntityType.CreateForeignKey2(pMPlanDevice, pMPlan);

            PMPlanDeviceTypeEntityType.CreateForeignKey1(pMPlanDeviceType, deviceType);
            PMPlanDeviceTypeEntityType.CreateForeignKey2(pMPlanDeviceType, pMPlan);

            PMPlanLocationEntityType.CreateForeignKey1(pMPlanLocation, location);
            PMPlanLocationEntityType.CreateForeignKey2(pMPlanLocation, pMPlan);

            PMPlanWorkFormEntityType.CreateForeignKey1(pMPlanWorkForm, workForm);
            PMPlanWorkFormEntityType.CreateForeignKey2(pMPlanWorkForm, pMPlan);

            // pMRule keys to sRCategory, contract, user, jobNumber, pMRuleUpdate and user.
            // pMRuleUpdate keys back to pMRule.
            PMRuleEntityType.CreateForeignKey1(pMRule, sRCategory);
            PMRuleEntityType.CreateForeignKey2(pMRule, contract);
            PMRuleEntityType.CreateForeignKey3(pMRule, user);
            PMRuleEntityType.CreateForeignKey4(pMRule, jobNumber);
            PMRuleEntityType.CreateForeignKey5(pMRule, pMRuleUpdate);
            PMRuleEntityType.CreateForeignKey6(pMRule, user);

            // pMRuleAssignee pairs pMRule with user. The device and device-type links also key to
            // workForm.
            PMRuleAssigneeEntityType.CreateForeignKey1(pMRuleAssignee, pMRule);
            PMRuleAssigneeEntityType.CreateForeignKey2(pMRuleAssignee, user);

            PMRuleDeviceEntityType.CreateForeignKey1(pMRuleDevice, device);
            PMRuleDeviceEntityType.CreateForeignKey2(pMRuleDevice, pMRule);
            PMRuleDeviceEntityType.CreateForeignKey3(pMRuleDevice, workForm);

            // This logical-state-type row has only one key, to pMRule.
            PMRuleDeviceLogicalStateTypeEntityType.CreateForeignKey1(pMRuleDeviceLogicalStateType, pMRule);

            PMRuleDeviceTypeEntityType.CreateForeignKey1(pMRuleDeviceType, deviceType);
            PMRuleDeviceTypeEntityType.CreateForeignKey2(pMRuleDeviceType, pMRule);
            PMRuleDeviceTypeEntityType.CreateForeignKey3(pMRuleDeviceType, workForm);

            // The location and parent-device links pair location or device with pMRule.
            PMRuleLocationEntityType.CreateForeignKey1(pMRuleLocation, location);
            PMRuleLocationEntityType.CreateForeignKey2(pMRuleLocation, pMRule);

            PMRuleParentDeviceEntityType.CreateForeignKey1(pMRuleParentDevice, device);
            PMRuleParentDeviceEntityType.CreateForeignKey2(pMRuleParentDevice, pMRule);

            // permission keys twice to user.
            PermissionEntityType.CreateForeignKey1(permission, user);
            PermissionEntityType.CreateForeignKey2(permission, user);

            // Each address, geolocation and contactInfo type keys to exactly one of person,
            // personHistory or pointOfContact.
            Address2EntityType.CreateForeignKey1(address2, person);

            Geolocation1EntityType.CreateForeignKey1(geolocation1, person);

            ContactInfoEntityType.CreateForeignKey1(contactInfo, person);

            Address3EntityType.CreateForeignKey1(address3, personHistory);

            Geolocation2EntityType.CreateForeignKey1(geolocation2, personHistory);

            ContactInfo0EntityType.CreateForeignKey1(contactInfo0, personHistory);

            ContactInfo1EntityType.CreateForeignKey1(contactInfo1, pointOfContact);

            // powerDBDeviceGuid keys only to user.
            PowerDBDeviceGuidEntityType.CreateForeignKey1(powerDBDeviceGuid, user);

            // printoutRecipient keys to contract and user. priority keys only to contract.
            PrintoutRecipientEntityType.CreateForeignKey1(printoutRecipient, contract);
            PrintoutRecipientEntityType.CreateForeignKey2(printoutRecipient, user);

            PriorityEntityType.CreateForeignKey1(priority, contract);

            // problemCause keys to user twice, to itself and to user again.
            ProblemCauseEntityType.CreateForeignKey1(problemCause, user);
            ProblemCauseEntityType.CreateForeignKey2(problemCause, user);
            ProblemCauseEntityType.CreateForeignKey3(problemCause, problemCause);
            ProblemCauseEntityType.CreateForeignKey4(problemCause, user);

            MaterializedPath4EntityType.CreateForeignKey1(materializedPath4, problemCause);

            // productionCell keys to user, productionLine and user. Its three link types follow.
            ProductionCellEntityType.CreateForeignKey1(productionCell, user);
            ProductionCellEntityType.CreateForeignKey2(productionCell, productionLine);
            ProductionCellEntityType.CreateForeignKey3(productionCell, user);

            ProductionCellDeviceTypeEntityType.CreateForeignKey1(productionCellDeviceType, deviceType);
            ProductionCellDeviceTypeEntityType.CreateForeignKey2(productionCellDeviceType, productionCell);

            ProductionCellPersonEntityType.CreateForeignKey1(productionCellPerson, user);
            ProductionCellPersonEntityType.CreateForeignKey2(productionCellPerson, productionCell);

            ProductionCellTaskTemplateTypeEntityType.CreateForeignKey1(productionCellTaskTemplateType, productionCell);
            ProductionCellTaskTemplateTypeEntityType.CreateForeignKey2(productionCellTaskTemplateType, taskTemplateType);

            // purchaseOrder, purchaseOrderLine and purchasingInfo each get a single key.
            PurchaseOrderEntityType.CreateForeignKey1(purchaseOrder, billOfMaterial);

            PurchaseOrderLineEntityType.CreateForeignKey1(purchaseOrderLine, purchaseOrder);

            PurchasingInfoEntityType.CreateForeignKey1(purchasingInfo, billOfMaterialItem);

            // requestLog keys to user. resolution keys three times to user.
            RequestLogEntityType.CreateForeignKey1(requestLog, user);

            ResolutionEntityType.CreateForeignKey1(resolution, user);
            ResolutionEntityType.CreateForeignKey2(resolution, user);
            ResolutionEntityType.CreateForeignKey3(resolution, user);

            // rolePermission keys to permission and role. rulesOfBehaviorSetting keys to
            // instanceSetting.
            RolePermissionEntityType.CreateForeignKey1(rolePermission, permission);
            RolePermissionEntityType.CreateForeignKey2(rolePermission, role);

            RulesOfBehaviorSettingEntityType.CreateForeignKey1(rulesOfBehaviorSetting, instanceSetting);

            // sR has twenty-four keys. These include two to user, two to problemCause and one to
            // itself. Several go to derived types: sRCategory, workFormAttributeDefinition,
            // immsTask, sRStateUpdateRecord, sRUpdate, sRTaskRule, sRState and sRStateReason.
            SREntityType.CreateForeignKey1(sR, serviceBudget);
            SREntityType.CreateForeignKey2(sR, sRCategory);
            SREntityType.CreateForeignKey3(sR, problemCause);
            SREntityType.CreateForeignKey4(sR, contract);
            SREntityType.CreateForeignKey5(sR, user);
            SREntityType.CreateForeignKey6(sR, workFormAttributeDefinition);
            SREntityType.CreateForeignKey7(sR, immsTask);
            SREntityType.CreateForeignKey8(sR, device);
            SREntityType.CreateForeignKey9(sR, drawingPin);
            SREntityType.CreateForeignKey10(sR, fileMetaData);
            SREntityType.CreateForeignKey11(sR, problemCause);
            SREntityType.CreateForeignKey12(sR, jobNumber);
            SREntityType.CreateForeignKey13(sR, sRStateUpdateRecord);
            SREntityType.CreateForeignKey14(sR, sRUpdate);
            SREntityType.CreateForeignKey15(sR, location);
            SREntityType.CreateForeignKey16(sR, pMRule);
            SREntityType.CreateForeignKey17(sR, priority);
            SREntityType.CreateForeignKey18(sR, resolution);
            SREntityType.CreateForeignKey19(sR, sRTaskRule);
            SREntityType.CreateForeignKey20(sR, locationType);
            SREntityType.CreateForeignKey21(sR, sRState);
            SREntityType.CreateForeignKey22(sR, sRStateReason);
            SREntityType.CreateForeignKey23(sR, sR);
            SREntityType.CreateForeignKey24(sR, user);

            // chargeSummary keys to sR, and price22 through price25 key to chargeSummary.
            ChargeSummaryEntityType.CreateForeignKey1(chargeSummary, sR);

            Price22EntityType.CreateForeignKey1(price22, chargeSummary);

            Price23EntityType.CreateForeignKey1(price23, chargeSummary);

            Price24EntityType.CreateForeignKey1(price24, chargeSummary);

            Price25EntityType.CreateForeignKey1(price25, chargeSummary);

            // price26 and price27 key to sR directly, not to chargeSummary.
            Price26EntityType.CreateForeignKey1(price26, sR);

            Price27EntityType.CreateForeignKey1(price27, sR);

            // sRAssignee keys to sR then user.
            SRAssigneeEntityType.CreateForeignKey1(sRAssignee, sR);
            SRAssigneeEntityType.CreateForeignKey2(sRAssignee, user);

            // The sR value keys put eavAttribute first and sR second.
            SRAttributeChoiceEntityType.CreateForeignKey1(sRAttributeChoice, eavAttribute);
            SRAttributeChoiceEntityType.CreateForeignKey2(sRAttributeChoice, sR);
            SRAttributeChoiceEntityType.CreateForeignKey3(sRAttributeChoice, attributeChoice);

            SRAttributeDatetimeEntityType.CreateForeignKey1(sRAttributeDatetime, eavAttribute);
            SRAttributeDatetimeEntityType.CreateForeignKey2(sRAttributeDatetime, sR);

            SRAttributeDoubleEntityType.CreateForeignKey1(sRAttributeDouble, eavAttribute);
            SRAttributeDoubleEntityType.CreateForeignKey2(sRAttributeDouble, sR);

            SRAttributeLongEntityType.CreateForeignKey1(sRAttributeLong, eavAttribute);
            SRAttributeLongEntityType.CreateForeignKey2(sRAttributeLong, sR);

            SRAttributeStringEntityType.CreateForeignKey1(sRAttributeString, eavAttribute);
            SRAttributeStringEntityType.CreateForeignKey2(sRAttributeString, sR);

            // sRCategoryAttribute keys to sRAttribute, sRCategory, attributeChoice, contract,
            // fileMetaData and sRCategoryAttributeSymptomCondition. That condition type keys back
            // to sRCategoryAttribute.
            SRCategoryAttributeEntityType.CreateForeignKey1(sRCategoryAttribute, sRAttribute);
            SRCategoryAttributeEntityType.CreateForeignKey2(sRCategoryAttribute, sRCategory);
            SRCategoryAttributeEntityType.CreateForeignKey3(sRCategoryAttribute, attributeChoice);
            SRCategoryAttributeEntityType.CreateForeignKey4(sRCategoryAttribute, contract);
            SRCategoryAttributeEntityType.CreateForeignKey5(sRCategoryAttribute, fileMetaData);
            SRCategoryAttributeEntityType.CreateForeignKey6(sRCategoryAttribute, sRCategoryAttributeSymptomCondition);

            // The attribute condition and state behavior both key to sRCategoryAttribute. The
            // state behavior's other key goes to entityState.
            SRCategoryAttributeConditionEntityType.CreateForeignKey1(sRCategoryAttributeCondition, sRCategoryAttribute);
            SRCategoryAttributeConditionEntityType.CreateForeignKey2(sRCategoryAttributeCondition, attributeChoice);

            SRCategoryAttributeStateBehaviorEntityType.CreateForeignKey1(sRCategoryAttributeStateBehavior, sRCategoryAttribute);
            SRCategoryAttributeStateBehaviorEntityType.CreateForeignKey2(sRCategoryAttributeStateBehavior, entityState);

            // The symptom condition keys to sRCategoryAttribute. Its symptom link keys to the
            // condition and to symptom.
            SRCategoryAttributeSymptomConditionEntityType.CreateForeignKey1(sRCategoryAttributeSymptomCondition, sRCategoryAttribute);

            SRCategoryAttributeSymptomConditionSymptomEntityType.CreateForeignKey1(sRCategoryAttributeSymptomConditionSymptom, sRCategoryAttributeSymptomCondition);
            SRCategoryAttributeSymptomConditionSymptomEntityType.CreateForeignKey2(sRCategoryAttributeSymptomConditionSymptom, symptom);

            // sRCategory links pair it with deviceType or symptom. The field behavior has only the
            // sRCategory key.
            SRCategoryDeviceTypeEntityType.CreateForeignKey1(sRCategoryDeviceType, sRCategory);
            SRCategoryDeviceTypeEntityType.CreateForeignKey2(sRCategoryDeviceType, deviceType);

            SRCategoryFieldBehaviorEntityType.CreateForeignKey1(sRCategoryFieldBehavior, sRCategory);

            // The state field behavior keys to sRState and sRStateMachineLink.
            SRCategoryStateFieldBehaviorEntityType.CreateForeignKey1(sRCategoryStateFieldBehavior, sRState);
            SRCategoryStateFieldBehaviorEntityType.CreateForeignKey2(sRCategoryStateFieldBehavior, sRStateMachineLink);

            SRCategorySymptomEntityType.CreateForeignKey1(sRCategorySymptom, sRCategory);
            SRCategorySymptomEntityType.CreateForeignKey2(sRCategorySymptom, symptom);

            // The notification keys to user. Its event, state and state-reason types each key back
            // to it.
            SRDefaultNotificationEntityType.CreateForeignKey1(sRDefaultNotification, user);

            SRDefaultNotificationEventEntityType.CreateForeignKey1(sRDefaultNotificationEvent, sRDefaultNotification);

            SRDefaultNotificationStateEntityType.CreateForeignKey1(sRDefaultNotificationState, sRDefaultNotification);
            SRDefaultNotificationStateEntityType.CreateForeignKey2(sRDefaultNotificationState, sRState);

            SRDefaultNotificationStateReasonEntityType.CreateForeignKey1(sRDefaultNotificationStateReason, sRDefaultNotification);
            SRDefaultNotificationStateReasonEntityType.CreateForeignKey2(sRDefaultNotificationStateReason, sRStateReason);

            // sRHistory keys to sRCategory, contract, user, location, priority, sR and sRState.
            SRHistoryEntityType.CreateForeignKey1(sRHistory, sRCategory);
            SRHistoryEntityType.CreateForeignKey2(sRHistory, contract);
            SRHistoryEntityType.CreateForeignKey3(sRHistory, user);
            SRHistoryEntityType.CreateForeignKey4(sRHistory, location);
            SRHistoryEntityType.CreateForeignKey5(sRHistory, priority);
            SRHistoryEntityType.CreateForeignKey6(sRHistory, sR);
            SRHistoryEntityType.CreateForeignKey7(sRHistory, sRState);

            // The sRHistory value keys put eavAttribute first.
            SRHistoryChoiceEntityType.CreateForeignKey1(sRHistoryChoice, eavAttribute);
            SRHistoryChoiceEntityType.CreateForeignKey2(sRHistoryChoice, sRHistory);
            SRHistoryChoiceEntityType.CreateForeignKey3(sRHistoryChoice, attributeChoice);

            SRHistoryDatetimeEntityType.CreateForeignKey1(sRHistoryDatetime, eavAttribute);
            SRHistoryDatetimeEntityType.CreateForeignKey2(sRHistoryDatetime, sRHistory);

            SRHistoryDoubleEntityType.CreateForeignKey1(sRHistoryDouble, eavAttribute);
            SRHistoryDoubleEntityType.CreateForeignKey2(sRHistoryDouble, sRHistory);

            SRHistoryLongEntityType.CreateForeignKey1(sRHistoryLong, eavAttribute);
            SRHistoryLongEntityType.CreateForeignKey2(sRHistoryLong, sRHistory);

            SRHistoryStringEntityType.CreateForeignKey1(sRHistoryString, eavAttribute);
            SRHistoryStringEntityType.CreateForeignKey2(sRHistoryString, sRHistory);

            // sRInitialSymptom keys to initialDeviceIssue, sR and symptom.
            SRInitialSymptomEntityType.CreateForeignKey1(sRInitialSymptom, initialDeviceIssue);
            SRInitialSymptomEntityType.CreateForeignKey2(sRInitialSymptom, sR);
            SRInitialSymptomEntityType.CreateForeignKey3(sRInitialSymptom, symptom);

            // sRLink holds two keys to sR and one to sRLinkType.
            SRLinkEntityType.CreateForeignKey1(sRLink, sR);
            SRLinkEntityType.CreateForeignKey2(sRLink, sR);
            SRLinkEntityType.CreateForeignKey3(sRLink, sRLinkType);

            // sRLinkType keys twice to user.
            SRLinkTypeEntityType.CreateForeignKey1(sRLinkType, user);
            SRLinkTypeEntityType.CreateForeignKey2(sRLinkType, user);

            // sRRule keys to contract, user, priority, sRCategory and user. sRTaskRule inherits
            // these.
            SRRuleEntityType.CreateForeignKey1(sRRule, contract);
            SRRuleEntityType.CreateForeignKey2(sRRule, user);
            SRRuleEntityType.CreateForeignKey3(sRRule, priority);
            SRRuleEntityType.CreateForeignKey4(sRRule, sRCategory);
            SRRuleEntityType.CreateForeignKey5(sRRule, user);

            // sRStateMachineLink keys to sRCategory, contract and sRStateMachine.
            // wTStateMachineLink has the same shape.
            SRStateMachineLinkEntityType.CreateForeignKey1(sRStateMachineLink, sRCategory);
            SRStateMachineLinkEntityType.CreateForeignKey2(sRStateMachineLink, contract);
            SRStateMachineLinkEntityType.CreateForeignKey3(sRStateMachineLink, sRStateMachine);

            // sRSubscription keys to user and sR. Its filter types follow, most putting the filter
            // principal first and sRSubscription second.
            SRSubscriptionEntityType.CreateForeignKey1(sRSubscription, user);
            SRSubscriptionEntityType.CreateForeignKey2(sRSubscription, sR);

            // Both metric filter types key to benchmarkTimeMetric and sRSubscription.
            SRSubscriptionAtRiskMetricEntityType.CreateForeignKey1(sRSubscriptionAtRiskMetric, benchmarkTimeMetric);
            SRSubscriptionAtRiskMetricEntityType.CreateForeignKey2(sRSubscriptionAtRiskMetric, sRSubscription);

            SRSubscriptionContractEntityType.CreateForeignKey1(sRSubscriptionContract, contract);
            SRSubscriptionContractEntityType.CreateForeignKey2(sRSubscriptionContract, sRSubscription);

            SRSubscriptionDeviceEntityType.CreateForeignKey1(sRSubscriptionDevice, device);
            SRSubscriptionDeviceEntityType.CreateForeignKey2(sRSubscriptionDevice, sRSubscription);

            SRSubscriptionDeviceTypeEntityType.CreateForeignKey1(sRSubscriptionDeviceType, deviceType);
            SRSubscriptionDeviceTypeEntityType.CreateForeignKey2(sRSubscriptionDeviceType, sRSubscription);

            SRSubscriptionEventEntityType.CreateForeignKey1(sRSubscriptionEvent, sRSubscription);

            SRSubscriptionInvoiceStateEntityType.CreateForeignKey1(sRSubscriptionInvoiceState, invoiceState);
            SRSubscriptionInvoiceStateEntityType.CreateForeignKey2(sRSubscriptionInvoiceState, sRSubscription);

            SRSubscriptionInvoiceStateReasonEntityType.CreateForeignKey1(sRSubscriptionInvoiceStateReason, invoiceStateReason);
            SRSubscriptionInvoiceStateReasonEntityType.CreateForeignKey2(sRSubscriptionInvoiceStateReason, sRSubscription);

            SRSubscriptionLocationEntityType.CreateForeignKey1(sRSubscriptionLocation, location);
            SRSubscriptionLocationEntityType.CreateForeignKey2(sRSubscriptionLocation, sRSubscription);

            // sRSubscriptionMobile keys to person and sR, not to sRSubscription.
            SRSubscriptionMobileEntityType.CreateForeignKey1(sRSubscriptionMobile, person);
            SRSubscriptionMobileEntityType.CreateForeignKey2(sRSubscriptionMobile, sR);

            SRSubscriptionPastDueMetricEntityType.CreateForeignKey1(sRSubscriptionPastDueMetric, benchmarkTimeMetric);
            SRSubscriptionPastDueMetricEntityType.CreateForeignKey2(sRSubscriptionPastDueMetric, sRSubscription);

            SRSubscriptionPersonEntityType.CreateForeignKey1(sRSubscriptionPerson, person);
            SRSubscriptionPersonEntityType.CreateForeignKey2(sRSubscriptionPerson, sRSubscription);

            // The Priority filter has only the sRSubscription key. The Symptom filter puts
            // sRSubscription first.
            SRSubscriptionPriorityEntityType.CreateForeignKey1(sRSubscriptionPriority, sRSubscription);

            SRSubscriptionSRCategoryEntityType.CreateForeignKey1(sRSubscriptionSRCategory, sRCategory);
            SRSubscriptionSRCategoryEntityType.CreateForeignKey2(sRSubscriptionSRCategory, sRSubscription);

            SRSubscriptionSRStateEntityType.CreateForeignKey1(sRSubscriptionSRState, sRState);
            SRSubscriptionSRStateEntityType.CreateForeignKey2(sRSubscriptionSRState, sRSubscription);

            SRSubscriptionSRStateReasonEntityType.CreateForeignKey1(sRSubscriptionSRStateReason, sRStateReason);
            SRSubscriptionSRStateReasonEntityType.CreateForeignKey2(sRSubscriptionSRStateReason, sRSubscription);

            SRSubscriptionSymptomEntityType.CreateForeignKey1(sRSubscriptionSymptom, sRSubscription);
            SRSubscriptionSymptomEntityType.CreateForeignKey2(sRSubscriptionSymptom, symptom);

            SRSubscriptionWTStateEntityType.CreateForeignKey1(sRSubscriptionWTState, wTState);
            SRSubscriptionWTStateEntityType.CreateForeignKey2(sRSubscriptionWTState, sRSubscription);

            SRSubscriptionWTStateReasonEntityType.CreateForeignKey1(sRSubscriptionWTStateReason, wTStateReason);
            SRSubscriptionWTStateReasonEntityType.CreateForeignKey2(sRSubscriptionWTStateReason, sRSubscription);

            // sRSymptom keys to deviceIssue, sR and symptom.
            SRSymptomEntityType.CreateForeignKey1(sRSymptom, deviceIssue);
            SRSymptomEntityType.CreateForeignKey2(sRSymptom, sR);
            SRSymptomEntityType.CreateForeignKey3(sRSymptom, symptom);

            // The device and device-type task rule links pair their principal with sRTaskRule.
            // Their task set template links then key to those links and to deviceTaskSetTemplate.
            SRTaskRuleDeviceEntityType.CreateForeignKey1(sRTaskRuleDevice, device);
            SRTaskRuleDeviceEntityType.CreateForeignKey2(sRTaskRuleDevice, sRTaskRule);

            SRTaskRuleDeviceTaskSetTemplateEntityType.CreateForeignKey1(sRTaskRuleDeviceTaskSetTemplate, sRTaskRuleDevice);
            SRTaskRuleDeviceTaskSetTemplateEntityType.CreateForeignKey2(sRTaskRuleDeviceTaskSetTemplate, deviceTaskSetTemplate);

            SRTaskRuleDeviceTypeEntityType.CreateForeignKey1(sRTaskRuleDeviceType, deviceType);
            SRTaskRuleDeviceTypeEntityType.CreateForeignKey2(sRTaskRuleDeviceType, sRTaskRule);

            SRTaskRuleDeviceTypeTaskSetTemplateEntityType.CreateForeignKey1(sRTaskRuleDeviceTypeTaskSetTemplate, sRTaskRuleDeviceType);
            SRTaskRuleDeviceTypeTaskSetTemplateEntityType.CreateForeignKey2(sRTaskRuleDeviceTypeTaskSetTemplate, deviceTaskSetTemplate);

            // The location and system task rule links pair location or device with sRTaskRule.
            SRTaskRuleLocationEntityType.CreateForeignKey1(sRTaskRuleLocation, location);
            SRTaskRuleLocationEntityType.CreateForeignKey2(sRTaskRuleLocation, sRTaskRule);

            SRTaskRuleSystemEntityType.CreateForeignKey1(sRTaskRuleSystem, device);
            SRTaskRuleSystemEntityType.CreateForeignKey2(sRTaskRuleSystem, sRTaskRule);

            // geolocation3 keys to sRUpdate. sRUpdateAssignee keys to sRUpdate and user.
            Geolocation3EntityType.CreateForeignKey1(geolocation3, sRUpdate);

            SRUpdateAssigneeEntityType.CreateForeignKey1(sRUpdateAssignee, sRUpdate);
            SRUpdateAssigneeEntityType.CreateForeignKey2(sRUpdateAssignee, user);

            // schedule keys only to pMRule.
            ScheduleEntityType.CreateForeignKey1(schedule, pMRule);

            // The three server update types each key only to serverUpdateJob.
            ServerUpdateDependencyEntityType.CreateForeignKey1(serverUpdateDependency, serverUpdateJob);

            ServerUpdatePayloadEntityType.CreateForeignKey1(serverUpdatePayload, serverUpdateJob);

            ServerUpdateRollbackRefreshEntityType.CreateForeignKey1(serverUpdateRollbackRefresh, serverUpdateJob);

            // serviceBudget keys to contract and two users. price28 and the category and location
            // links key to it.
            ServiceBudgetEntityType.CreateForeignKey1(serviceBudget, contract);
            ServiceBudgetEntityType.CreateForeignKey2(serviceBudget, user);
            ServiceBudgetEntityType.CreateForeignKey3(serviceBudget, user);

            Price28EntityType.CreateForeignKey1(price28, serviceBudget);

            ServiceBudgetCategoryEntityType.CreateForeignKey1(serviceBudgetCategory, sRCategory);
            ServiceBudgetCategoryEntityType.CreateForeignKey2(serviceBudgetCategory, serviceBudget);

            ServiceBudgetLocationEntityType.CreateForeignKey1(serviceBudgetLocation, location);
            ServiceBudgetLocationEntityType.CreateForeignKey2(serviceBudgetLocation, serviceBudget);

            // serviceTerms keys to paymentTerms, and price29 and price30 key to serviceTerms.
            ServiceTermsEntityType.CreateForeignKey1(serviceTerms, paymentTerms);

            Price29EntityType.CreateForeignKey1(price29, serviceTerms);

            Price30EntityType.CreateForeignKey1(price30, serviceTerms);

            // The SMS rule keys to contract, user, person and user.
            SmsContractNotificationRuleEntityType.CreateForeignKey1(smsContractNotificationRule, contract);
            SmsContractNotificationRuleEntityType.CreateForeignKey2(smsContractNotificationRule, user);
            SmsContractNotificationRuleEntityType.CreateForeignKey3(smsContractNotificationRule, person);
            SmsContractNotificationRuleEntityType.CreateForeignKey4(smsContractNotificationRule, user);

            // stateReason keys to entityState.
            StateReasonEntityType.CreateForeignKey1(stateReason, entityState);

            // stateUpdateRecord has six keys: stateReason, entityState, machineTransition, itself
            // twice and entityUpdateWithState. entityUpdateWithState keys back to it.
            StateUpdateRecordEntityType.CreateForeignKey1(stateUpdateRecord, stateReason);
            StateUpdateRecordEntityType.CreateForeignKey2(stateUpdateRecord, entityState);
            StateUpdateRecordEntityType.CreateForeignKey3(stateUpdateRecord, machineTransition);
            StateUpdateRecordEntityType.CreateForeignKey4(stateUpdateRecord, stateUpdateRecord);
            StateUpdateRecordEntityType.CreateForeignKey5(stateUpdateRecord, stateUpdateRecord);
            StateUpdateRecordEntityType.CreateForeignKey6(stateUpdateRecord, entityUpdateWithState);

            // supplyConditionCode keys twice to user.
            SupplyConditionCodeEntityType.CreateForeignKey1(supplyConditionCode, user);
            SupplyConditionCodeEntityType.CreateForeignKey2(supplyConditionCode, user);

            // symptom keys to user twice, to itself and to user again.
            SymptomEntityType.CreateForeignKey1(symptom, user);
            SymptomEntityType.CreateForeignKey2(symptom, user);
            SymptomEntityType.CreateForeignKey3(symptom, symptom);
            SymptomEntityType.CreateForeignKey4(symptom, user);

            // materializedPath5 keys to symptom. symptomOccurrences keys to contract, deviceType
            // and symptom.
            MaterializedPath5EntityType.CreateForeignKey1(materializedPath5, symptom);

            SymptomOccurrencesEntityType.CreateForeignKey1(symptomOccurrences, contract);
            SymptomOccurrencesEntityType.CreateForeignKey2(symptomOccurrences, deviceType);
            SymptomOccurrencesEntityType.CreateForeignKey3(symptomOccurrences, symptom);

            // task has ten keys: two users, workFormData, workForm, workFormImage, taskUpdate,
            // taskStatusReason, taskSet, taskTemplate and user. workFormData keys back to task.
            TaskEntityType.CreateForeignKey1(task, user);
            TaskEntityType.CreateForeignKey2(task, user);
            TaskEntityType.CreateForeignKey3(task, workFormData);
            TaskEntityType.CreateForeignKey4(task, workForm);
            TaskEntityType.CreateForeignKey5(task, workFormImage);
            TaskEntityType.CreateForeignKey6(task, taskUpdate);
            TaskEntityType.CreateForeignKey7(task, taskStatusReason);
            TaskEntityType.CreateForeignKey8(task, taskSet);
            TaskEntityType.CreateForeignKey9(task, taskTemplate);
            TaskEntityType.CreateForeignKey10(task, user);

            // taskSet keys only to taskSetTemplate.
            TaskSetEntityType.CreateForeignKey1(taskSet, taskSetTemplate);

            // taskSetEntityStateLink keys to entityState and taskSetTemplate.
            TaskSetEntityStateLinkEntityType.CreateForeignKey1(taskSetEntityStateLink, entityState);
            TaskSetEntityStateLinkEntityType.CreateForeignKey2(taskSetEntityStateLink, taskSetTemplate);

            // The task template link keys to the state link and to immsTaskTemplate.
            TaskSetEntityStateTaskTemplateLinkEntityType.CreateForeignKey1(taskSetEntityStateTaskTemplateLink, taskSetEntityStateLink);
            TaskSetEntityStateTaskTemplateLinkEntityType.CreateForeignKey2(taskSetEntityStateTaskTemplateLink, immsTaskTemplate);

            // taskSetTemplate keys to user, entityStateMachine and user.
            TaskSetTemplateEntityType.CreateForeignKey1(taskSetTemplate, user);
            TaskSetTemplateEntityType.CreateForeignKey2(taskSetTemplate, entityStateMachine);
            TaskSetTemplateEntityType.CreateForeignKey3(taskSetTemplate, user);

            // These two template link types key to attributeChoice or eavAttribute, and then to
            // taskSetTemplate.
            TaskSetTemplateAttributeChoiceEntityType.CreateForeignKey1(taskSetTemplateAttributeChoice, attributeChoice);
            TaskSetTemplateAttributeChoiceEntityType.CreateForeignKey2(taskSetTemplateAttributeChoice, taskSetTemplate);

            TaskSetTemplateNoValueAttributeEntityType.CreateForeignKey1(taskSetTemplateNoValueAttribute, eavAttribute);
            TaskSetTemplateNoValueAttributeEntityType.CreateForeignKey2(taskSetTemplateNoValueAttribute, taskSetTemplate);

            // taskStatusReason keys twice to user.
            TaskStatusReasonEntityType.CreateForeignKey1(taskStatusReason, user);
            TaskStatusReasonEntityType.CreateForeignKey2(taskStatusReason, user);

            // taskTemplate keys to user, permission, taskTemplateType and user.
            TaskTemplateEntityType.CreateForeignKey1(taskTemplate, user);
            TaskTemplateEntityType.CreateForeignKey2(taskTemplate, permission);
            TaskTemplateEntityType.CreateForeignKey3(taskTemplate, taskTemplateType);
            TaskTemplateEntityType.CreateForeignKey4(taskTemplate, user);

            // The three taskTemplate link types key to attributeChoice or eavAttribute and then to
            // taskTemplate.
            TaskTemplateAttributeChoiceEntityType.CreateForeignKey1(taskTemplateAttributeChoice, attributeChoice);
            TaskTemplateAttributeChoiceEntityType.CreateForeignKey2(taskTemplateAttributeChoice, taskTemplate);

            TaskTemplateEavIncludeEntityType.CreateForeignKey1(taskTemplateEavInclude, eavAttribute);
            TaskTemplateEavIncludeEntityType.CreateForeignKey2(taskTemplateEavInclude, taskTemplate);

            TaskTemplateNoValueAttributeEntityType.CreateForeignKey1(taskTemplateNoValueAttribute, eavAttribute);
            TaskTemplateNoValueAttributeEntityType.CreateForeignKey2(taskTemplateNoValueAttribute, taskTemplate);

            // taskTemplateType keys twice to user.
            TaskTemplateTypeEntityType.CreateForeignKey1(taskTemplateType, user);
            TaskTemplateTypeEntityType.CreateForeignKey2(taskTemplateType, user);

            // The precondition keys to the task template link and to taskTemplate.
            TaskToTaskTemplatePreconditionEntityType.CreateForeignKey1(taskToTaskTemplatePrecondition, taskSetEntityStateTaskTemplateLink);
            TaskToTaskTemplatePreconditionEntityType.CreateForeignKey2(taskToTaskTemplatePrecondition, taskTemplate);

            // taskWT pairs immsTask with wT.
            TaskWTEntityType.CreateForeignKey1(taskWT, immsTask);
            TaskWTEntityType.CreateForeignKey2(taskWT, wT);

            // The schedule block keys to user, unavailableBlockCategory, user and user.
            UnavailableScheduleBlockEntityType.CreateForeignKey1(unavailableScheduleBlock, user);
            UnavailableScheduleBlockEntityType.CreateForeignKey2(unavailableScheduleBlock, unavailableBlockCategory);
            UnavailableScheduleBlockEntityType.CreateForeignKey3(unavailableScheduleBlock, user);
            UnavailableScheduleBlockEntityType.CreateForeignKey4(unavailableScheduleBlock, user);

            // updateFile keys to fileMetaData and entityUpdate. Its thumbnail keys to fileMetaData
            // and updateFile.
            UpdateFileEntityType.CreateForeignKey1(updateFile, fileMetaData);
            UpdateFileEntityType.CreateForeignKey2(updateFile, entityUpdate);

            UpdateFileThumbnailEntityType.CreateForeignKey1(updateFileThumbnail, fileMetaData);
            UpdateFileThumbnailEntityType.CreateForeignKey2(updateFileThumbnail, updateFile);

            // organizationStructure0 keys only to user.
            OrganizationStructure0EntityType.CreateForeignKey1(organizationStructure0, user);

            // userMobileSession and userPermission key only to user.
            UserMobileSessionEntityType.CreateForeignKey1(userMobileSession, user);

            UserPermissionEntityType.CreateForeignKey1(userPermission, user);

            // userPermissionContract keys to contract and userPermission.
            UserPermissionContractEntityType.CreateForeignKey1(userPermissionContract, contract);
            UserPermissionContractEntityType.CreateForeignKey2(userPermissionContract, userPermission);

            // userRole keys to role and user.
            UserRoleEntityType.CreateForeignKey1(userRole, role);
            UserRoleEntityType.CreateForeignKey2(userRole, user);

            // valueRangeAttributeChoice keys to attributeChoice and valueRange.
            ValueRangeAttributeChoiceEntityType.CreateForeignKey1(valueRangeAttributeChoice, attributeChoice);
            ValueRangeAttributeChoiceEntityType.CreateForeignKey2(valueRangeAttributeChoice, valueRange);

            // wT has twelve keys: sRCategory, contract, three users, wTStateUpdateRecord,
            // wTUpdate, location, pMRule, priority, sR and wTState. wTStateUpdateRecord keys back
            // to wT.
            WTEntityType.CreateForeignKey1(wT, sRCategory);
            WTEntityType.CreateForeignKey2(wT, contract);
            WTEntityType.CreateForeignKey3(wT, user);
            WTEntityType.CreateForeignKey4(wT, wTStateUpdateRecord);
            WTEntityType.CreateForeignKey5(wT, wTUpdate);
            WTEntityType.CreateForeignKey6(wT, user);
            WTEntityType.CreateForeignKey7(wT, location);
            WTEntityType.CreateForeignKey8(wT, pMRule);
            WTEntityType.CreateForeignKey9(wT, priority);
            WTEntityType.CreateForeignKey10(wT, sR);
            WTEntityType.CreateForeignKey11(wT, wTState);
            WTEntityType.CreateForeignKey12(wT, user);

            // chargeSummary0 keys to wT, and price31 through price34 key to chargeSummary0.
            ChargeSummary0EntityType.CreateForeignKey1(chargeSummary0, wT);

            Price31EntityType.CreateForeignKey1(price31, chargeSummary0);

            Price32EntityType.CreateForeignKey1(price32, chargeSummary0);

            Price33EntityType.CreateForeignKey1(price33, chargeSummary0);

            Price34EntityType.CreateForeignKey1(price34, chargeSummary0);

            // wTAssignee puts user first and wT second, the reverse of sRAssignee's order.
            WTAssigneeEntityType.CreateForeignKey1(wTAssignee, user);
            WTAssigneeEntityType.CreateForeignKey2(wTAssignee, wT);

            // wTDeviceIssue keys to deviceIssue and wT.
            WTDeviceIssueEntityType.CreateForeignKey1(wTDeviceIssue, deviceIssue);
            WTDeviceIssueEntityType.CreateForeignKey2(wTDeviceIssue, wT);

            // wTStateMachineLink keys to sRCategory, contract and wTStateMachine.
            WTStateMachineLinkEntityType.CreateForeignKey1(wTStateMachineLink, sRCategory);
            WTStateMachineLinkEntityType.CreateForeignKey2(wTStateMachineLink, contract);
            WTStateMachineLinkEntityType.CreateForeignKey3(wTStateMachineLink, wTStateMachine);

            // geolocation4 keys only to wTUpdate.
            Geolocation4EntityType.CreateForeignKey1(geolocation4, wTUpdate);

            // workForm keys to user, workFormRevision and user. workFormRevision keys back to
            // workForm.
            WorkFormEntityType.CreateForeignKey1(workForm, user);
            WorkFormEntityType.CreateForeignKey2(workForm, workFormRevision);
            WorkFormEntityType.CreateForeignKey3(workForm, user);

            // workFormAttribute keys to workFormAttributeDefinition, attributeChoice,
            // fileMetaData, valueRange and workFormSection.
            WorkFormAttributeEntityType.CreateForeignKey1(workFormAttribute, workFormAttributeDefinition);
            WorkFormAttributeEntityType.CreateForeignKey2(workFormAttribute, attributeChoice);
            WorkFormAttributeEntityType.CreateForeignKey3(workFormAttribute, fileMetaData);
            WorkFormAttributeEntityType.CreateForeignKey4(workFormAttribute, valueRange);
            WorkFormAttributeEntityType.CreateForeignKey5(workFormAttribute, workFormSection);

            // workFormCategory keys twice to user. Its link type pairs workFormCategory with
            // workForm.
            WorkFormCategoryEntityType.CreateForeignKey1(workFormCategory, user);
            WorkFormCategoryEntityType.CreateForeignKey2(workFormCategory, user);

            WorkFormCategoryLinkEntityType.CreateForeignKey1(workFormCategoryLink, workFormCategory);
            WorkFormCategoryLinkEntityType.CreateForeignKey2(workFormCategoryLink, workForm);

            // workFormData keys to user, device, workFormRevision, sR, task and wT.
            WorkFormDataEntityType.CreateForeignKey1(workFormData, user);
            WorkFormDataEntityType.CreateForeignKey2(workFormData, device);
            WorkFormDataEntityType.CreateForeignKey3(workFormData, workFormRevision);
            WorkFormDataEntityType.CreateForeignKey4(workFormData, sR);
            WorkFormDataEntityType.CreateForeignKey5(workFormData, task);
            WorkFormDataEntityType.CreateForeignKey6(workFormData, wT);

            // Each WorkFormData link keys to workFormNativeData and the matching value type.
            WorkFormDataChoiceEntityType.CreateForeignKey1(workFormDataChoice, workFormNativeData);
            WorkFormDataChoiceEntityType.CreateForeignKey2(workFormDataChoice, workFormValueChoice);

            WorkFormDataDatetimeEntityType.CreateForeignKey1(workFormDataDatetime, workFormNativeData);
            WorkFormDataDatetimeEntityType.CreateForeignKey2(workFormDataDatetime, workFormValueDatetime);

            WorkFormDataDoubleEntityType.CreateForeignKey1(workFormDataDouble, workFormNativeData);
            WorkFormDataDoubleEntityType.CreateForeignKey2(workFormDataDouble, workFormValueDouble);

            WorkFormDataFileEntityType.CreateForeignKey1(workFormDataFile, workFormNativeData);
            WorkFormDataFileEntityType.CreateForeignKey2(workFormDataFile, workFormValueFile);

            WorkFormDataLongEntityType.CreateForeignKey1(workFormDataLong, workFormNativeData);
            WorkFormDataLongEntityType.CreateForeignKey2(workFormDataLong, workFormValueLong);

            WorkFormDataStringEntityType.CreateForeignKey1(workFormDataString, workFormNativeData);
            WorkFormDataStringEntityType.CreateForeignKey2(workFormDataString, workFormValueString);

            // workFormDeviceType pairs deviceType with workForm.
            WorkFormDeviceTypeEntityType.CreateForeignKey1(workFormDeviceType, deviceType);
            WorkFormDeviceTypeEntityType.CreateForeignKey2(workFormDeviceType, workForm);

            // workFormImage keys to user, fileMetaData, workFormRevision and user.
            WorkFormImageEntityType.CreateForeignKey1(workFormImage, user);
            WorkFormImageEntityType.CreateForeignKey2(workFormImage, fileMetaData);
            WorkFormImageEntityType.CreateForeignKey3(workFormImage, workFormRevision);
            WorkFormImageEntityType.CreateForeignKey4(workFormImage, user);

            // workFormRevision keys to workForm. All three revision subtypes inherit this key.
            WorkFormRevisionEntityType.CreateForeignKey1(workFormRevision, workForm);

            // workFormSection keys to itself and to workFormRevision.
            WorkFormSectionEntityType.CreateForeignKey1(workFormSection, workFormSection);
            WorkFormSectionEntityType.CreateForeignKey2(workFormSection, workFormRevision);

            // The section condition keys to workFormAttribute and workFormSection. Its choice type
            // keys to attributeChoice and the condition.
            WorkFormSectionConditionEntityType.CreateForeignKey1(workFormSectionCondition, workFormAttribute);
            WorkFormSectionConditionEntityType.CreateForeignKey2(workFormSectionCondition, workFormSection);

            WorkFormSectionConditionChoiceEntityType.CreateForeignKey1(workFormSectionConditionChoice, attributeChoice);
            WorkFormSectionConditionChoiceEntityType.CreateForeignKey2(workFormSectionConditionChoice, workFormSectionCondition);

            // workFormSectionDeviceType pairs deviceType with workFormSection.
            WorkFormSectionDeviceTypeEntityType.CreateForeignKey1(workFormSectionDeviceType, deviceType);
            WorkFormSectionDeviceTypeEntityType.CreateForeignKey2(workFormSectionDeviceType, workFormSection);

            // The workFormValue keys put eavAttribute first and workFormNativeData second. Choice
            // adds attributeChoice.
            WorkFormValueChoiceEntityType.CreateForeignKey1(workFormValueChoice, eavAttribute);
            WorkFormValueChoiceEntityType.CreateForeignKey2(workFormValueChoice, workFormNativeData);
            WorkFormValueChoiceEntityType.CreateForeignKey3(workFormValueChoice, attributeChoice);

            WorkFormValueDatetimeEntityType.CreateForeignKey1(workFormValueDatetime, eavAttribute);
            WorkFormValueDatetimeEntityType.CreateForeignKey2(workFormValueDatetime, workFormNativeData);

            WorkFormValueDoubleEntityType.CreateForeignKey1(workFormValueDouble, eavAttribute);
            WorkFormValueDoubleEntityType.CreateForeignKey2(workFormValueDouble, workFormNativeData);

            WorkFormValueLongEntityType.CreateForeignKey1(workFormValueLong, eavAttribute);
            WorkFormValueLongEntityType.CreateForeignKey2(workFormValueLong, workFormNativeData);

            WorkFormValueStringEntityType.CreateForeignKey1(workFormValueString, eavAttribute);
            WorkFormValueStringEntityType.CreateForeignKey2(workFormValueString, workFormNativeData);

            // workProgressReport keys to user, device, deviceState and user.
            WorkProgressReportEntityType.CreateForeignKey1(workProgressReport, user);
            WorkProgressReportEntityType.CreateForeignKey2(workProgressReport, device);
            WorkProgressReportEntityType.CreateForeignKey3(workProgressReport, deviceState);
            WorkProgressReportEntityType.CreateForeignKey4(workProgressReport, user);

            // The keys that derived types add on top of their base begin here. sRProcessor adds
            // contract.
            SRProcessorEntityType.CreateForeignKey1(sRProcessor, contract);

            // deletedDeviceTask adds contract, device and sRTaskRule. deletedPMTask adds contract,
            // device and pMRule.
            DeletedDeviceTaskEntityType.CreateForeignKey1(deletedDeviceTask, contract);
            DeletedDeviceTaskEntityType.CreateForeignKey2(deletedDeviceTask, device);
            DeletedDeviceTaskEntityType.CreateForeignKey3(deletedDeviceTask, sRTaskRule);

            DeletedPMTaskEntityType.CreateForeignKey1(deletedPMTask, contract);
            DeletedPMTaskEntityType.CreateForeignKey2(deletedPMTask, device);
            DeletedPMTaskEntityType.CreateForeignKey3(deletedPMTask, pMRule);

            // Most eavFile subtypes key to eavAttribute and an owner. The order differs by family:
            // asset and assetModel put the owner first, and the others put eavAttribute first.
            AssemblyTemplateElementAttributeFileEntityType.CreateForeignKey1(assemblyTemplateElementAttributeFile, eavAttribute);
            AssemblyTemplateElementAttributeFileEntityType.CreateForeignKey2(assemblyTemplateElementAttributeFile, assemblyTemplateElement);

            AssetAttributeFileEntityType.CreateForeignKey1(assetAttributeFile, asset);
            AssetAttributeFileEntityType.CreateForeignKey2(assetAttributeFile, eavAttribute);

            // The history file types key to assetAttribute or deviceAttribute rather than
            // eavAttribute. sRHistoryFile keys to eavAttribute.
            AssetHistoryFileEntityType.CreateForeignKey1(assetHistoryFile, assetAttribute);
            AssetHistoryFileEntityType.CreateForeignKey2(assetHistoryFile, assetHistory);

            AssetModelAttributeFileEntityType.CreateForeignKey1(assetModelAttributeFile, assetModel);
            AssetModelAttributeFileEntityType.CreateForeignKey2(assetModelAttributeFile, eavAttribute);

            DeviceAttributeFileEntityType.CreateForeignKey1(deviceAttributeFile, eavAttribute);
            DeviceAttributeFileEntityType.CreateForeignKey2(deviceAttributeFile, device);

            DeviceHistoryFileEntityType.CreateForeignKey1(deviceHistoryFile, deviceAttribute);
            DeviceHistoryFileEntityType.CreateForeignKey2(deviceHistoryFile, deviceHistory);

            LocationAttributeFileEntityType.CreateForeignKey1(locationAttributeFile, eavAttribute);
            LocationAttributeFileEntityType.CreateForeignKey2(locationAttributeFile, location);

            SRAttributeFileEntityType.CreateForeignKey1(sRAttributeFile, eavAttribute);
            SRAttributeFileEntityType.CreateForeignKey2(sRAttributeFile, sR);

            SRHistoryFileEntityType.CreateForeignKey1(sRHistoryFile, eavAttribute);
            SRHistoryFileEntityType.CreateForeignKey2(sRHistoryFile, sRHistory);

            WorkFormValueFileEntityType.CreateForeignKey1(workFormValueFile, eavAttribute);
            WorkFormValueFileEntityType.CreateForeignKey2(workFormValueFile, workFormNativeData);

            // assetCategory adds a key to assetStateMachine, and sRCategory adds a key to
            // permission.
            AssetCategoryEntityType.CreateForeignKey1(assetCategory, assetStateMachine);

            SRCategoryEntityType.CreateForeignKey1(sRCategory, permission);

            // deviceLinkUpdate keys to deviceLink, completing the two-way pair with deviceLink's
            // key to it.
            DeviceLinkUpdateEntityType.CreateForeignKey1(deviceLinkUpdate, deviceLink);

            // This key completes the two-way pair between entityUpdateWithState and
            // stateUpdateRecord.
            EntityUpdateWithStateEntityType.CreateForeignKey1(entityUpdateWithState, stateUpdateRecord);

            // pMRuleUpdate keys to pMRule, matching pMRule's key to it.
            PMRuleUpdateEntityType.CreateForeignKey1(pMRuleUpdate, pMRule);

            // user adds a key to authenticationProvider and three self-keys.
            UserEntityType.CreateForeignKey1(user, authenticationProvider);
            UserEntityType.CreateForeignKey2(user, user);
            UserEntityType.CreateForeignKey3(user, user);
            UserEntityType.CreateForeignKey4(user, user);

            // userHistory keys to authenticationProvider and twice to user.
            UserHistoryEntityType.CreateForeignKey1(userHistory, authenticationProvider);
            UserHistoryEntityType.CreateForeignKey2(userHistory, user);
            UserHistoryEntityType.CreateForeignKey3(userHistory, user);

            // sRTaskRule adds a key to locationType.
            SRTaskRuleEntityType.CreateForeignKey1(sRTaskRule, locationType);

            // The two service terms subtypes each add one key: contract or priority.
            ContractServiceTermsEntityType.CreateForeignKey1(contractServiceTerms, contract);

            PriorityServiceTermsEntityType.CreateForeignKey1(priorityServiceTerms, priority);

            // Each state update record subtype keys back to its owner. This closes the two-way
            // pairs with asset, device, invoice, sR and wT.
            AssetStateUpdateRecordEntityType.CreateForeignKey1(assetStateUpdateRecord, asset);

            DeviceStateUpdateRecordEntityType.CreateForeignKey1(deviceStateUpdateRecord, device);

            InvoiceStateUpdateRecordEntityType.CreateForeignKey1(invoiceStateUpdateRecord, invoice);

            SRStateUpdateRecordEntityType.CreateForeignKey1(sRStateUpdateRecord, sR);

            WTStateUpdateRecordEntityType.CreateForeignKey1(wTStateUpdateRecord, wT);

            // immsTask adds keys to asset, sR, location and sR again.
            ImmsTaskEntityType.CreateForeignKey1(immsTask, asset);
            ImmsTaskEntityType.CreateForeignKey2(immsTask, sR);
            ImmsTaskEntityType.CreateForeignKey3(immsTask, location);
            ImmsTaskEntityType.CreateForeignKey4(immsTask, sR);

            // Both Imms template subtypes add a key to contract.
            ImmsTaskSetTemplateEntityType.CreateForeignKey1(immsTaskSetTemplate, contract);

            ImmsTaskTemplateEntityType.CreateForeignKey1(immsTaskTemplate, contract);

            // The PDF data and PDF revision subtypes add a key to fileMetaData.
            WorkFormPDFDataEntityType.CreateForeignKey1(workFormPDFData, fileMetaData);

            WorkFormPDFRevisionEntityType.CreateForeignKey1(workFormPDFRevision, fileMetaData);

            // immsEntityUpdate adds eleven keys, including one to entityUpdate, its own root base
            // type.
            ImmsEntityUpdateEntityType.CreateForeignKey1(immsEntityUpdate, asset);
            ImmsEntityUpdateEntityType.CreateForeignKey2(immsEntityUpdate, autoProcessor);
            ImmsEntityUpdateEntityType.CreateForeignKey3(immsEntityUpdate, device);
            ImmsEntityUpdateEntityType.CreateForeignKey4(immsEntityUpdate, workFormData);
            ImmsEntityUpdateEntityType.CreateForeignKey5(immsEntityUpdate, invoice);
            ImmsEntityUpdateEntityType.CreateForeignKey6(immsEntityUpdate, location);
            ImmsEntityUpdateEntityType.CreateForeignKey7(immsEntityUpdate, priority);
            ImmsEntityUpdateEntityType.CreateForeignKey8(immsEntityUpdate, sR);
            ImmsEntityUpdateEntityType.CreateForeignKey9(immsEntityUpdate, immsTask);
            ImmsEntityUpdateEntityType.CreateForeignKey10(immsEntityUpdate, entityUpdate);
            ImmsEntityUpdateEntityType.CreateForeignKey11(immsEntityUpdate, wT);

            // sRFormTask adds a key to sR and wTFormTask a key to wT.
            SRFormTaskEntityType.CreateForeignKey1(sRFormTask, sR);

            WTFormTaskEntityType.CreateForeignKey1(wTFormTask, wT);

            // deviceTask adds a key to device.
            DeviceTaskEntityType.CreateForeignKey1(deviceTask, device);

            // pMTask adds keys to user, device, user and pMRule.
            PMTaskEntityType.CreateForeignKey1(pMTask, user);
            PMTaskEntityType.CreateForeignKey2(pMTask, device);
            PMTaskEntityType.CreateForeignKey3(pMTask, user);
            PMTaskEntityType.CreateForeignKey4(pMTask, pMRule);

            // deviceTaskSetTemplate adds a self-key.
            DeviceTaskSetTemplateEntityType.CreateForeignKey1(deviceTaskSetTemplate, deviceTaskSetTemplate);

            // formTaskTemplate adds a key to workForm.
            FormTaskTemplateEntityType.CreateForeignKey1(formTaskTemplate, workForm);

            // deploymentUpdate holds two keys to deploymentHistory.
            DeploymentUpdateEntityType.CreateForeignKey1(deploymentUpdate, deploymentHistory);
            DeploymentUpdateEntityType.CreateForeignKey2(deploymentUpdate, deploymentHistory);

            // sRUpdate keys to sRHistory, and taskUpdate keys to taskStatusReason.
            SRUpdateEntityType.CreateForeignKey1(sRUpdate, sRHistory);

            TaskUpdateEntityType.CreateForeignKey1(taskUpdate, taskStatusReason);

            // assetUpdate keys to assetHistory, closing the loop with asset's key to assetUpdate.
            AssetUpdateEntityType.CreateForeignKey1(assetUpdate, assetHistory);

            // deviceUpdate keys to deviceIssue, deviceHistory and twice to asset.
            DeviceUpdateEntityType.CreateForeignKey1(deviceUpdate, deviceIssue);
            DeviceUpdateEntityType.CreateForeignKey2(deviceUpdate, deviceHistory);
            DeviceUpdateEntityType.CreateForeignKey3(deviceUpdate, asset);
            DeviceUpdateEntityType.CreateForeignKey4(deviceUpdate, asset);

            // deviceTaskUpdate keys to deviceHistory.
            DeviceTaskUpdateEntityType.CreateForeignKey1(deviceTaskUpdate, deviceHistory);

            // The last key ties caseListExportableQueryModel to the derived sRCategory.
            CaseListExportableQueryModelEntityType.CreateForeignKey1(caseListExportableQueryModel, sRCategory);

            // The annotation pass starts here and runs only after every key is wired. Each helper
            // receives just its own handle. Base-less types come first, in roughly their creation
            // order, and derived types follow.
            ActivityEntityType.CreateAnnotations(activity);

            ActivityCategoryEntityType.CreateAnnotations(activityCategory);

            AssemblyTemplateEntityType.CreateAnnotations(assemblyTemplate);

            AssemblyTemplateElementEntityType.CreateAnnotations(assemblyTemplateElement);

            AssemblyTemplateElementAttributeChoiceEntityType.CreateAnnotations(assemblyTemplateElementAttributeChoice);

            AssemblyTemplateElementAttributeChoiceConditionEntityType.CreateAnnotations(assemblyTemplateElementAttributeChoiceCondition);

            AssemblyTemplateElementAttributeDatetimeEntityType.CreateAnnotations(assemblyTemplateElementAttributeDatetime);

            AssemblyTemplateElementAttributeDoubleEntityType.CreateAnnotations(assemblyTemplateElementAttributeDouble);

            AssemblyTemplateElementAttributeLongEntityType.CreateAnnotations(assemblyTemplateElementAttributeLong);

            AssemblyTemplateElementAttributeStringEntityType.CreateAnnotations(assemblyTemplateElementAttributeString);

            AssemblyTemplateElementLinkEavValueMatchEntityType.CreateAnnotations(assemblyTemplateElementLinkEavValueMatch);

            AssemblyTemplateElementLinkTargetTypeEntityType.CreateAnnotations(assemblyTemplateElementLinkTargetType);

            AssetEntityType.CreateAnnotations(asset);

            LeaseEntityType.CreateAnnotations(lease);

            PriceEntityType.CreateAnnotations(price);

            MaterializedPathEntityType.CreateAnnotations(materializedPath);

            PurchaseEntityType.CreateAnnotations(purchase);

            Price0EntityType.CreateAnnotations(price0);

            WarrantyEntityType.CreateAnnotations(warranty);

            Price1EntityType.CreateAnnotations(price1);

            AssetAttributeChoiceEntityType.CreateAnnotations(assetAttributeChoice);

            AssetAttributeContractEntityType.CreateAnnotations(assetAttributeContract);

            AssetAttributeDatetimeEntityType.CreateAnnotations(assetAttributeDatetime);

            AssetAttributeDoubleEntityType.CreateAnnotations(assetAttributeDouble);

            AssetAttributeLongEntityType.CreateAnnotations(assetAttributeLong);

            AssetAttributeStringEntityType.CreateAnnotations(assetAttributeString);

            AssetConditionCodeEntityType.CreateAnnotations(assetConditionCode);

            AssetContractEntityType.CreateAnnotations(assetContract);

            AssetContractHistoryEntityType.CreateAnnotations(assetContractHistory);

            AssetHistoryEntityType.CreateAnnotations(assetHistory);

            JournalEntityType.CreateAnnotations(journal);

            Lease0EntityType.CreateAnnotations(lease0);

            Price2EntityType.CreateAnnotations(price2);

            MaterializedPath0EntityType.CreateAnnotations(materializedPath0);

            Purchase0EntityType.CreateAnnotations(purchase0);

            Price3EntityType.CreateAnnotations(price3);

            Warranty0EntityType.CreateAnnotations(warranty0);

            Price4EntityType.CreateAnnotations(price4);

            AssetHistoryChoiceEntityType.CreateAnnotations(assetHistoryChoice);

            AssetHistoryDatetimeEntityType.CreateAnnotations(assetHistoryDatetime);

            AssetHistoryDoubleEntityType.CreateAnnotations(assetHistoryDouble);

            AssetHistoryLongEntityType.CreateAnnotations(assetHistoryLong);

            AssetHistoryStringEntityType.CreateAnnotations(assetHistoryString);

            AssetIssueEntityType.CreateAnnotations(assetIssue);

            AssetIssueJobLogEntityType.CreateAnnotations(assetIssueJobLog);

            AssetIssueJobLogEntityEntityType.CreateAnnotations(assetIssueJobLogEntity);

            AssetIssueSymptomEntityType.CreateAnnotations(assetIssueSymptom);

            AssetModelEntityType.CreateAnnotations(assetModel);

            Price5EntityType.CreateAnnotations(price5);

            Price6EntityType.CreateAnnotations(price6);

            DimensionsEntityType.CreateAnnotations(dimensions);

            WeightEntityType.CreateAnnotations(weight);

            Dimensions0EntityType.CreateAnnotations(dimensions0);

            Weight0EntityType.CreateAnnotations(weight0);

            AssetModelAttributeChoiceEntityType.CreateAnnotations(assetModelAttributeChoice);

            AssetModelAttributeDatetimeEntityType.CreateAnnotations(assetModelAttributeDatetime);

            AssetModelAttributeDoubleEntityType.CreateAnnotations(assetModelAttributeDouble);

            AssetModelAttributeLongEntityType.CreateAnnotations(assetModelAttributeLong);

            AssetModelAttributeStringEntityType.CreateAnnotations(assetModelAttributeString);

            AssetSettingEntityType.CreateAnnotations(assetSetting);

            AssetTypeEntityType.CreateAnnotations(assetType);

            AssetTypeAttributeEntityType.CreateAnnotations(assetTypeAttribute);

            AssetTypeAttributeStateBehaviorEntityType.CreateAnnotations(assetTypeAttributeStateBehavior);

            AttributeChoiceEntityType.CreateAnnotations(attributeChoice);

            AttributeChoiceFilterEntityType.CreateAnnotations(attributeChoiceFilter);

            AttributeGroupEntityType.CreateAnnotations(attributeGroup);

            AuthenticationProviderEntityType.CreateAnnotations(authenticationProvider);

            AuthenticationProviderPropertyEntityType.CreateAnnotations(authenticationProviderProperty);

            AutoProcessorEntityType.CreateAnnotations(autoProcessor);

            BenchmarkTimeEntityType.CreateAnnotations(benchmarkTime);

            BenchmarkTimeMetricEntityType.CreateAnnotations(benchmarkTimeMetric);

            BillOfMaterialEntityType.CreateAnnotations(billOfMaterial);

            AddressEntityType.CreateAnnotations(address);

            BillOfMaterialItemEntityType.CreateAnnotations(billOfMaterialItem);

            Price7EntityType.CreateAnnotations(price7);

            BillableLaborEntityType.CreateAnnotations(billableLabor);

            Price8EntityType.CreateAnnotations(price8);

            BudgetEntityType.CreateAnnotations(budget);

            BudgetCategoryEntityType.CreateAnnotations(budgetCategory);

            BudgetItemEntityType.CreateAnnotations(budgetItem);

            Price9EntityType.CreateAnnotations(price9);

            ChoiceSetEntityType.CreateAnnotations(choiceSet);

            ChoiceSetValueEntityType.CreateAnnotations(choiceSetValue);

            ComplianceEntityType.CreateAnnotations(compliance);

            ContactVerificationEntityType.CreateAnnotations(contactVerification);

            ContractEntityType.CreateAnnotations(contract);

            ContractDefaultAssigneeEntityType.CreateAnnotations(contractDefaultAssignee);

            ContractFormTemplateEntityType.CreateAnnotations(contractFormTemplate);

            ContractJobNumberEntityType.CreateAnnotations(contractJobNumber);

            ContractLocationEntityType.CreateAnnotations(contractLocation);

            ContractPrintoutTemplateEntityType.CreateAnnotations(contractPrintoutTemplate);

            ContractSRTemplateEntityType.CreateAnnotations(contractSRTemplate);

            ContractTemplateJobEntityType.CreateAnnotations(contractTemplateJob);

            ContractTemplateLinkEntityType.CreateAnnotations(contractTemplateLink);

            ContractWorkFormEntityType.CreateAnnotations(contractWorkForm);

            CrashLogEntityType.CreateAnnotations(crashLog);

            CurrentGeolocationEntityType.CreateAnnotations(currentGeolocation);

            GeolocationEntityType.CreateAnnotations(geolocation);

            DefaultLeadTimeProfileEntityType.CreateAnnotations(defaultLeadTimeProfile);

            DefaultLeadTimeProfileRuleEntityType.CreateAnnotations(defaultLeadTimeProfileRule);

            DefaultLeadTimeProfileRuleDeviceTypeEntityType.CreateAnnotations(defaultLeadTimeProfileRuleDeviceType);

            DeletedSREntityType.CreateAnnotations(deletedSR);

            DeletedTaskEntityType.CreateAnnotations(deletedTask);

            DeploymentHistoryEntityType.CreateAnnotations(deploymentHistory);

            DeploymentDataEntityType.CreateAnnotations(deploymentData);

            DeploymentData0EntityType.CreateAnnotations(deploymentData0);

            DesignConnectorElementRuleEntityType.CreateAnnotations(designConnectorElementRule);

            DesignConnectorElementRuleAttributeEntityType.CreateAnnotations(designConnectorElementRuleAttribute);

            DesignConnectorProfileEntityType.CreateAnnotations(designConnectorProfile);

            DeviceEntityType.CreateAnnotations(device);

            MaterializedPath1EntityType.CreateAnnotations(materializedPath1);

            DeviceAssetComplianceJobEntityType.CreateAnnotations(deviceAssetComplianceJob);

            DeviceAttributeChoiceEntityType.CreateAnnotations(deviceAttributeChoice);

            DeviceAttributeConditionChoiceEntityType.CreateAnnotations(deviceAttributeConditionChoice);

            DeviceAttributeContractEntityType.CreateAnnotations(deviceAttributeContract);

            DeviceAttributeDatetimeEntityType.CreateAnnotations(deviceAttributeDatetime);

            DeviceAttributeDoubleEntityType.CreateAnnotations(deviceAttributeDouble);

            DeviceAttributeLocationChoiceEntityType.CreateAnnotations(deviceAttributeLocationChoice);

            DeviceAttributeLocationTypeEntityType.CreateAnnotations(deviceAttributeLocationType);

            DeviceAttributeLongEntityType.CreateAnnotations(deviceAttributeLong);

            DeviceAttributeStringEntityType.CreateAnnotations(deviceAttributeString);

            DeviceBorderColorEntityType.CreateAnnotations(deviceBorderColor);

            DeviceBulkTransitionJobEntityType.CreateAnnotations(deviceBulkTransitionJob);

            DeviceComplianceJobEntityType.CreateAnnotations(deviceComplianceJob);

            DeviceCompositionComplianceEntityType.CreateAnnotations(deviceCompositionCompliance);

            DeviceConnectionEntityType.CreateAnnotations(deviceConnection);

            DeviceContractEntityType.CreateAnnotations(deviceContract);

            DeviceHistoryEntityType.CreateAnnotations(deviceHistory);

            Journal0EntityType.CreateAnnotations(journal0);

            MaterializedPath2EntityType.CreateAnnotations(materializedPath2);

            DeviceHistoryChoiceEntityType.CreateAnnotations(deviceHistoryChoice);

            DeviceHistoryDatetimeEntityType.CreateAnnotations(deviceHistoryDatetime);

            DeviceHistoryDoubleEntityType.CreateAnnotations(deviceHistoryDouble);

            DeviceHistoryLongEntityType.CreateAnnotations(deviceHistoryLong);

            DeviceHistoryStringEntityType.CreateAnnotations(deviceHistoryString);

            DeviceIncomplianceEntityType.CreateAnnotations(deviceIncompliance);

            DeviceInheritedEavJobEntityType.CreateAnnotations(deviceInheritedEavJob);

            DeviceIssueEntityType.CreateAnnotations(deviceIssue);

            DeviceLinkEntityType.CreateAnnotations(deviceLink);

            DeviceLinkTypeEntityType.CreateAnnotations(deviceLinkType);

            DeviceLinkTypeDeviceTypeEntityType.CreateAnnotations(deviceLinkTypeDeviceType);

            DevicePlannedDateGeneratorJobEntityType.CreateAnnotations(devicePlannedDateGeneratorJob);

            DeviceSettingEntityType.CreateAnnotations(deviceSetting);

            DeviceStateDependencyEntityType.CreateAnnotations(deviceStateDependency);

            DeviceStateDeviceStateMachineLinkEntityType.CreateAnnotations(deviceStateDeviceStateMachineLink);

            DeviceTaskSetTemplateDeviceTypeEntityType.CreateAnnotations(deviceTaskSetTemplateDeviceType);

            DeviceTaskTemplateDeviceTypeEntityType.CreateAnnotations(deviceTaskTemplateDeviceType);

            DeviceTypeEntityType.CreateAnnotations(deviceType);

            DeviceTypeAllowedConnectionEntityType.CreateAnnotations(deviceTypeAllowedConnection);

            DeviceTypeAttributeEntityType.CreateAnnotations(deviceTypeAttribute);

            DeviceTypeAttributeStateBehaviorEntityType.CreateAnnotations(deviceTypeAttributeStateBehavior);

            DevicesAssetModelBoundValuesJobEntityType.CreateAnnotations(devicesAssetModelBoundValuesJob);

            DisposalConditionCodeEntityType.CreateAnnotations(disposalConditionCode);

            DownloadJobEntityType.CreateAnnotations(downloadJob);

            DrawingEntityType.CreateAnnotations(drawing);

            DrawingAssemblyEntityType.CreateAnnotations(drawingAssembly);

            DrawingDesignatorEntityType.CreateAnnotations(drawingDesignator);

            DrawingDeviceNameEntityType.CreateAnnotations(drawingDeviceName);

            DrawingPinEntityType.CreateAnnotations(drawingPin);

            DrawingSetEntityType.CreateAnnotations(drawingSet);

            DrawingSetContractEntityType.CreateAnnotations(drawingSetContract);

            DrawingThumbnailEntityType.CreateAnnotations(drawingThumbnail);

            EavAttributeEntityType.CreateAnnotations(eavAttribute);

            EavFileEntityType.CreateAnnotations(eavFile);

            EavFileThumbnailEntityType.CreateAnnotations(eavFileThumbnail);

            EntityCategoryEntityType.CreateAnnotations(entityCategory);

            EntityStateEntityType.CreateAnnotations(entityState);

            EntityStateMachineEntityType.CreateAnnotations(entityStateMachine);

            EntityUpdateEntityType.CreateAnnotations(entityUpdate);

            EntityUpdateGroupEntityType.CreateAnnotations(entityUpdateGroup);

            // The FTS_ types get annotations here, although none of them has a foreign key.
            FTS_AssetEntityType.CreateAnnotations(fTS_Asset);

            FTS_AssetAttributeDoubleEntityType.CreateAnnotations(fTS_AssetAttributeDouble);

            FTS_AssetAttributeLongEntityType.CreateAnnotations(fTS_AssetAttributeLong);

            FTS_AssetAttributeStringEntityType.CreateAnnotations(fTS_AssetAttributeString);

            FTS_AssetModelEntityType.CreateAnnotations(fTS_AssetModel);

            FTS_AssetTypeEntityType.CreateAnnotations(fTS_AssetType);

            FTS_DeviceEntityType.CreateAnnotations(fTS_Device);

            FTS_DeviceAttributeDoubleEntityType.CreateAnnotations(fTS_DeviceAttributeDouble);

            FTS_DeviceAttributeLongEntityType.CreateAnnotations(fTS_DeviceAttributeLong);

            FTS_DeviceAttributeStringEntityType.CreateAnnotations(fTS_DeviceAttributeString);

            FTS_DeviceTypeEntityType.CreateAnnotations(fTS_DeviceType);

            FTS_DrawingEntityType.CreateAnnotations(fTS_Drawing);

            FTS_DrawingSetEntityType.CreateAnnotations(fTS_DrawingSet);

            FTS_EavFileEntityType.CreateAnnotations(fTS_EavFile);

            FTS_EntityUpdateEntityType.CreateAnnotations(fTS_EntityUpdate);

            FTS_JobNumberEntityType.CreateAnnotations(fTS_JobNumber);

            FTS_LocationEntityType.CreateAnnotations(fTS_Location);

            FTS_LocationTypeEntityType.CreateAnnotations(fTS_LocationType);

            FTS_SREntityType.CreateAnnotations(fTS_SR);

            FTS_SrAttributeDoubleEntityType.CreateAnnotations(fTS_SrAttributeDouble);

            FTS_SrAttributeLongEntityType.CreateAnnotations(fTS_SrAttributeLong);

            FTS_SrAttributeStringEntityType.CreateAnnotations(fTS_SrAttributeString);

            FTS_WTEntityType.CreateAnnotations(fTS_WT);

            FTS_WorkFormEntityType.CreateAnnotations(fTS_WorkForm);

            FTS_WorkFormDataEntityType.CreateAnnotations(fTS_WorkFormData);

            FTS_WorkFormRevisionEntityType.CreateAnnotations(fTS_WorkFormRevision);

            FTS_WorkFormValueDoubleEntityType.CreateAnnotations(fTS_WorkFormValueDouble);

            FTS_WorkFormValueLongEntityType.CreateAnnotations(fTS_WorkFormValueLong);

            FTS_WorkFormValueStringEntityType.CreateAnnotations(fTS_WorkFormValueString);

            FeedbackJobEntityType.CreateAnnotations(feedbackJob);

            FeedbackSettingEntityType.CreateAnnotations(feedbackSetting);

            FileMetaDataEntityType.CreateAnnotations(fileMetaData);

            FileTypeSettingEntityType.CreateAnnotations(fileTypeSetting);

            FouoSettingEntityType.CreateAnnotations(fouoSetting);

            HolidayEntityType.CreateAnnotations(holiday);

            InitialDeviceIssueEntityType.CreateAnnotations(initialDeviceIssue);

            InstanceSettingEntityType.CreateAnnotations(instanceSetting);

            InvoiceEntityType.CreateAnnotations(invoice);

            Price10EntityType.CreateAnnotations(price10);

            Price11EntityType.CreateAnnotations(price11);

            Price12EntityType.CreateAnnotations(price12);

            Price13EntityType.CreateAnnotations(price13);

            Price14EntityType.CreateAnnotations(price14);

            Price15EntityType.CreateAnnotations(price15);

            Price16EntityType.CreateAnnotations(price16);

            InvoiceItemEntityType.CreateAnnotations(invoiceItem);

            Price17EntityType.CreateAnnotations(price17);

            Price18EntityType.CreateAnnotations(price18);

            JobNumberEntityType.CreateAnnotations(jobNumber);

            LaborCategoryEntityType.CreateAnnotations(laborCategory);

            LaborRateEntityType.CreateAnnotations(laborRate);

            Price19EntityType.CreateAnnotations(price19);

            LocalSettingEntityType.CreateAnnotations(localSetting);

            LocationEntityType.CreateAnnotations(location);

            Address0EntityType.CreateAnnotations(address0);

            Geolocation0EntityType.CreateAnnotations(geolocation0);

            MaterializedPath3EntityType.CreateAnnotations(materializedPath3);

            LocationAttributeChoiceEntityType.CreateAnnotations(locationAttributeChoice);

            LocationAttributeContractEntityType.CreateAnnotations(locationAttributeContract);

            LocationAttributeDatetimeEntityType.CreateAnnotations(locationAttributeDatetime);

            LocationAttributeDoubleEntityType.CreateAnnotations(locationAttributeDouble);

            LocationAttributeLongEntityType.CreateAnnotations(locationAttributeLong);

            LocationAttributeStringEntityType.CreateAnnotations(locationAttributeString);

            LocationTypeEntityType.CreateAnnotations(locationType);

            LocationTypeAttributeEntityType.CreateAnnotations(locationTypeAttribute);

            LocationTypeParentEntityType.CreateAnnotations(locationTypeParent);

            LogicalStateEntityType.CreateAnnotations(logicalState);

            MachineTransitionEntityType.CreateAnnotations(machineTransition);

            MaterialUsageEntityType.CreateAnnotations(materialUsage);

            Price20EntityType.CreateAnnotations(price20);

            MiscellaneousUsageEntityType.CreateAnnotations(miscellaneousUsage);

            Price21EntityType.CreateAnnotations(price21);

            OrganizationEntityType.CreateAnnotations(organization);

            Address1EntityType.CreateAnnotations(address1);

            OrganizationStructureEntityType.CreateAnnotations(organizationStructure);

            OrganizationPointOfContactEntityType.CreateAnnotations(organizationPointOfContact);

            OrganizationRoleEntityType.CreateAnnotations(organizationRole);

            OrganizationUserEntityType.CreateAnnotations(organizationUser);

            PMPlanEntityType.CreateAnnotations(pMPlan);

            PMPlanDeviceEntityType.CreateAnnotations(pMPlanDevice);

            PMPlanDeviceTypeEntityType.CreateAnnotations(pMPlanDeviceType);

            PMPlanLocationEntityType.CreateAnnotations(pMPlanLocation);

            PMPlanWorkFormEntityType.CreateAnnotations(pMPlanWorkForm);

            PMRuleEntityType.CreateAnnotations(pMRule);

            PMRuleAssigneeEntityType.CreateAnnotations(pMRuleAssignee);

            PMRuleDeviceEntityType.CreateAnnotations(pMRuleDevice);

            PMRuleDeviceLogicalStateTypeEntityType.CreateAnnotations(pMRuleDeviceLogicalStateType);

            PMRuleDeviceTypeEntityType.CreateAnnotations(pMRuleDeviceType);

            PMRuleLocationEntityType.CreateAnnotations(pMRuleLocation);

            PMRuleParentDeviceEntityType.CreateAnnotations(pMRuleParentDevice);

            PaymentTermsEntityType.CreateAnnotations(paymentTerms);

            PermissionEntityType.CreateAnnotations(permission);

            PersonEntityType.CreateAnnotations(person);

            Address2EntityType.CreateAnnotations(address2);

            Geolocation1EntityType.CreateAnnotations(geolocation1);

            ContactInfoEntityType.CreateAnnotations(contactInfo);

            PersonHistoryEntityType.CreateAnnotations(personHistory);

            Address3EntityType.CreateAnnotations(address3);

            Geolocation2EntityType.CreateAnnotations(geolocation2);

            ContactInfo0EntityType.CreateAnnotations(contactInfo0);

            PointOfContactEntityType.CreateAnnotations(pointOfContact);

            ContactInfo1EntityType.CreateAnnotations(contactInfo1);

            PowerDBDeviceGuidEntityType.CreateAnnotations(powerDBDeviceGuid);

            PrintoutRecipientEntityType.CreateAnnotations(printoutRecipient);

            PriorityEntityType.CreateAnnotations(priority);

            ProblemCauseEntityType.CreateAnnotations(problemCause);

            MaterializedPath4EntityType.CreateAnnotations(materializedPath4);

            ProductionCellEntityType.CreateAnnotations(productionCell);

            ProductionCellDeviceTypeEntityType.CreateAnnotations(productionCellDeviceType);

            ProductionCellPersonEntityType.CreateAnnotations(productionCellPerson);

            ProductionCellTaskTemplateTypeEntityType.CreateAnnotations(productionCellTaskTemplateType);

            ProductionLineEntityType.CreateAnnotations(productionLine);

            PurchaseOrderEntityType.CreateAnnotations(purchaseOrder);

            PurchaseOrderLineEntityType.CreateAnnotations(purchaseOrderLine);

            PurchasingInfoEntityType.CreateAnnotations(purchasingInfo);

            RequestLogEntityType.CreateAnnotations(requestLog);

            ResolutionEntityType.CreateAnnotations(resolution);

            RoleEntityType.CreateAnnotations(role);

            RolePermissionEntityType.CreateAnnotations(rolePermission);

            RulesOfBehaviorSettingEntityType.CreateAnnotations(rulesOfBehaviorSetting);

            SREntityType.CreateAnnotations(sR);

            ChargeSummaryEntityType.CreateAnnotations(chargeSummary);

            Price22EntityType.CreateAnnotations(price22);

            Price23EntityType.CreateAnnotations(price23);

            Price24EntityType.CreateAnnotations(price24);

            Price25EntityType.CreateAnnotations(price25);

            Price26EntityType.CreateAnnotations(price26);

            Price27EntityType.CreateAnnotations(price27);

            SRAssigneeEntityType.CreateAnnotations(sRAssignee);

            SRAttributeChoiceEntityType.CreateAnnotations(sRAttributeChoice);

            SRAttributeDatetimeEntityType.CreateAnnotations(sRAttributeDatetime);

            SRAttributeDoubleEntityType.CreateAnnotations(sRAttributeDouble);

            SRAttributeLongEntityType.CreateAnnotations(sRAttributeLong);

            SRAttributeStringEntityType.CreateAnnotations(sRAttributeString);

            SRCategoryAttributeEntityType.CreateAnnotations(sRCategoryAttribute);

            SRCategoryAttributeConditionEntityType.CreateAnnotations(sRCategoryAttributeCondition);

            SRCategoryAttributeStateBehaviorEntityType.CreateAnnotations(sRCategoryAttributeStateBehavior);

            SRCategoryAttributeSymptomConditionEntityType.CreateAnnotations(sRCategoryAttributeSymptomCondition);

            SRCategoryAttributeSymptomConditionSymptomEntityType.CreateAnnotations(sRCategoryAttributeSymptomConditionSymptom);

            SRCategoryDeviceTypeEntityType.CreateAnnotations(sRCategoryDeviceType);

            SRCategoryFieldBehaviorEntityType.CreateAnnotations(sRCategoryFieldBehavior);

            SRCategoryStateFieldBehaviorEntityType.CreateAnnotations(sRCategoryStateFieldBehavior);

            SRCategorySymptomEntityType.CreateAnnotations(sRCategorySymptom);

            SRDefaultNotificationEntityType.CreateAnnotations(sRDefaultNotification);

            SRDefaultNotificationEventEntityType.CreateAnnotations(sRDefaultNotificationEvent);

            SRDefaultNotificationStateEntityType.CreateAnnotations(sRDefaultNotificationState);

            SRDefaultNotificationStateReasonEntityType.CreateAnnotations(sRDefaultNotificationStateReason);

            SRHistoryEntityType.CreateAnnotations(sRHistory);

            SRHistoryChoiceEntityType.CreateAnnotations(sRHistoryChoice);

            SRHistoryDatetimeEntityType.CreateAnnotations(sRHistoryDatetime);

            SRHistoryDoubleEntityType.CreateAnnotations(sRHistoryDouble);

            SRHistoryLongEntityType.CreateAnnotations(sRHistoryLong);

            SRHistoryStringEntityType.CreateAnnotations(sRHistoryString);

            SRInitialSymptomEntityType.CreateAnnotations(sRInitialSymptom);

            SRLinkEntityType.CreateAnnotations(sRLink);

            SRLinkTypeEntityType.CreateAnnotations(sRLinkType);

            SRRuleEntityType.CreateAnnotations(sRRule);

            SRStateMachineLinkEntityType.CreateAnnotations(sRStateMachineLink);

            SRSubscriptionEntityType.CreateAnnotations(sRSubscription);

            SRSubscriptionAtRiskMetricEntityType.CreateAnnotations(sRSubscriptionAtRiskMetric);

            SRSubscriptionContractEntityType.CreateAnnotations(sRSubscriptionContract);

            SRSubscriptionDeviceEntityType.CreateAnnotations(sRSubscriptionDevice);

            SRSubscriptionDeviceTypeEntityType.CreateAnnotations(sRSubscriptionDeviceType);

            SRSubscriptionEventEntityType.CreateAnnotations(sRSubscriptionEvent);

            SRSubscriptionInvoiceStateEntityType.CreateAnnotations(sRSubscriptionInvoiceState);

            SRSubscriptionInvoiceStateReasonEntityType.CreateAnnotations(sRSubscriptionInvoiceStateReason);

            SRSubscriptionLocationEntityType.CreateAnnotations(sRSubscriptionLocation);

            SRSubscriptionMobileEntityType.CreateAnnotations(sRSubscriptionMobile);

            SRSubscriptionPastDueMetricEntityType.CreateAnnotations(sRSubscriptionPastDueMetric);

            SRSubscriptionPersonEntityType.CreateAnnotations(sRSubscriptionPerson);

            SRSubscriptionPriorityEntityType.CreateAnnotations(sRSubscriptionPriority);

            SRSubscriptionSRCategoryEntityType.CreateAnnotations(sRSubscriptionSRCategory);

            SRSubscriptionSRStateEntityType.CreateAnnotations(sRSubscriptionSRState);

            SRSubscriptionSRStateReasonEntityType.CreateAnnotations(sRSubscriptionSRStateReason);

            SRSubscriptionSymptomEntityType.CreateAnnotations(sRSubscriptionSymptom);

            SRSubscriptionWTStateEntityType.CreateAnnotations(sRSubscriptionWTState);

            SRSubscriptionWTStateReasonEntityType.CreateAnnotations(sRSubscriptionWTStateReason);

            SRSymptomEntityType.CreateAnnotations(sRSymptom);

            SRTaskRuleDeviceEntityType.CreateAnnotations(sRTaskRuleDevice);

            SRTaskRuleDeviceTaskSetTemplateEntityType.CreateAnnotations(sRTaskRuleDeviceTaskSetTemplate);

            SRTaskRuleDeviceTypeEntityType.CreateAnnotations(sRTaskRuleDeviceType);

            SRTaskRuleDeviceTypeTaskSetTemplateEntityType.CreateAnnotations(sRTaskRuleDeviceTypeTaskSetTemplate);

            SRTaskRuleLocationEntityType.CreateAnnotations(sRTaskRuleLocation);

            SRTaskRuleSystemEntityType.CreateAnnotations(sRTaskRuleSystem);

            Geolocation3EntityType.CreateAnnotations(geolocation3);

            SRUpdateAssigneeEntityType.CreateAnnotations(sRUpdateAssignee);

            ScheduleEntityType.CreateAnnotations(schedule);

            ServerUpdateDependencyEntityType.CreateAnnotations(serverUpdateDependency);

            ServerUpdateJobEntityType.CreateAnnotations(serverUpdateJob);

            ServerUpdatePayloadEntityType.CreateAnnotations(serverUpdatePayload);

            ServerUpdateRollbackRefreshEntityType.CreateAnnotations(serverUpdateRollbackRefresh);

            ServiceBudgetEntityType.CreateAnnotations(serviceBudget);

            Price28EntityType.CreateAnnotations(price28);

            ServiceBudgetCategoryEntityType.CreateAnnotations(serviceBudgetCategory);

            ServiceBudgetLocationEntityType.CreateAnnotations(serviceBudgetLocation);

            ServiceTermsEntityType.CreateAnnotations(serviceTerms);

            Price29EntityType.CreateAnnotations(price29);

            Price30EntityType.CreateAnnotations(price30);

            SmsContractNotificationRuleEntityType.CreateAnnotations(smsContractNotificationRule);

            StateReasonEntityType.CreateAnnotations(stateReason);

            StateUpdateRecordEntityType.CreateAnnotations(stateUpdateRecord);

            SupplyConditionCodeEntityType.CreateAnnotations(supplyConditionCode);

            SustainmentDeviceIdsToDeleteEntityType.CreateAnnotations(sustainmentDeviceIdsToDelete);

            SymptomEntityType.CreateAnnotations(symptom);

            MaterializedPath5EntityType.CreateAnnotations(materializedPath5);

            SymptomOccurrencesEntityType.CreateAnnotations(symptomOccurrences);

            TaskEntityType.CreateAnnotations(task);

            TaskSetEntityType.CreateAnnotations(taskSet);

            TaskSetEntityStateLinkEntityType.CreateAnnotations(taskSetEntityStateLink);

            TaskSetEntityStateTaskTemplateLinkEntityType.CreateAnnotations(taskSetEntityStateTaskTemplateLink);

            TaskSetTemplateEntityType.CreateAnnotations(taskSetTemplate);

            TaskSetTemplateAttributeChoiceEntityType.CreateAnnotations(taskSetTemplateAttributeChoice);

            TaskSetTemplateNoValueAttributeEntityType.CreateAnnotations(taskSetTemplateNoValueAttribute);

            TaskStatusReasonEntityType.CreateAnnotations(taskStatusReason);

            TaskTemplateEntityType.CreateAnnotations(taskTemplate);

            TaskTemplateAttributeChoiceEntityType.CreateAnnotations(taskTemplateAttributeChoice);

            TaskTemplateEavIncludeEntityType.CreateAnnotations(taskTemplateEavInclude);

            TaskTemplateNoValueAttributeEntityType.CreateAnnotations(taskTemplateNoValueAttribute);

            TaskTemplateTypeEntityType.CreateAnnotations(taskTemplateType);

            TaskToTaskTemplatePreconditionEntityType.CreateAnnotations(taskToTaskTemplatePrecondition);

            TaskWTEntityType.CreateAnnotations(taskWT);

            UnavailableBlockCategoryEntityType.CreateAnnotations(unavailableBlockCategory);

            UnavailableScheduleBlockEntityType.CreateAnnotations(unavailableScheduleBlock);

            UpdateFileEntityType.CreateAnnotations(updateFile);

            UpdateFileThumbnailEntityType.CreateAnnotations(updateFileThumbnail);

            OrganizationStructure0EntityType.CreateAnnotations(organizationStructure0);

            UserMobileSessionEntityType.CreateAnnotations(userMobileSession);

            UserPermissionEntityType.CreateAnnotations(userPermission);

            UserPermissionContractEntityType.CreateAnnotations(userPermissionContract);

            UserRoleEntityType.CreateAnnotations(userRole);

            ValueRangeEntityType.CreateAnnotations(valueRange);

            ValueRangeAttributeChoiceEntityType.CreateAnnotations(valueRangeAttributeChoice);

            WTEntityType.CreateAnnotations(wT);

            ChargeSummary0EntityType.CreateAnnotations(chargeSummary0);

            Price31EntityType.CreateAnnotations(price31);

            Price32EntityType.CreateAnnotations(price32);

            Price33EntityType.CreateAnnotations(price33);

            Price34EntityType.CreateAnnotations(price34);

            WTAssigneeEntityType.CreateAnnotations(wTAssignee);

            WTDeviceIssueEntityType.CreateAnnotations(wTDeviceIssue);

            WTStateMachineLinkEntityType.CreateAnnotations(wTStateMachineLink);

            Geolocation4EntityType.CreateAnnotations(geolocation4);

            WorkCalendarEntityType.CreateAnnotations(workCalendar);

            WorkFormEntityType.CreateAnnotations(workForm);

            WorkFormAttributeEntityType.CreateAnnotations(workFormAttribute);

            WorkFormCategoryEntityType.CreateAnnotations(workFormCategory);

            WorkFormCategoryLinkEntityType.CreateAnnotations(workFormCategoryLink);

            WorkFormDataEntityType.CreateAnnotations(workFormData);

            WorkFormDataChoiceEntityType.CreateAnnotations(workFormDataChoice);

            WorkFormDataDatetimeEntityType.CreateAnnotations(workFormDataDatetime);

            WorkFormDataDoubleEntityType.CreateAnnotations(workFormDataDouble);

            WorkFormDataFileEntityType.CreateAnnotations(workFormDataFile);

            WorkFormDataLongEntityType.CreateAnnotations(workFormDataLong);

            WorkFormDataStringEntityType.CreateAnnotations(workFormDataString);

            WorkFormDeviceTypeEntityType.CreateAnnotations(workFormDeviceType);

            WorkFormImageEntityType.CreateAnnotations(workFormImage);

            WorkFormRevisionEntityType.CreateAnnotations(workFormRevision);

            WorkFormSectionEntityType.CreateAnnotations(workFormSection);

            WorkFormSectionConditionEntityType.CreateAnnotations(workFormSectionCondition);

            WorkFormSectionConditionChoiceEntityType.CreateAnnotations(workFormSectionConditionChoice);

            WorkFormSectionDeviceTypeEntityType.CreateAnnotations(workFormSectionDeviceType);

            WorkFormValueChoiceEntityType.CreateAnnotations(workFormValueChoice);

            WorkFormValueDatetimeEntityType.CreateAnnotations(workFormValueDatetime);

            WorkFormValueDoubleEntityType.CreateAnnotations(workFormValueDouble);

            WorkFormValueLongEntityType.CreateAnnotations(workFormValueLong);

            WorkFormValueStringEntityType.CreateAnnotations(workFormValueString);

            WorkProgressReportEntityType.CreateAnnotations(workProgressReport);

            // Derived type annotations follow the same level-by-level order as their creation.
            AssetAttributeGroupEntityType.CreateAnnotations(assetAttributeGroup);

            DeviceAttributeGroupEntityType.CreateAnnotations(deviceAttributeGroup);

            LocationAttributeGroupEntityType.CreateAnnotations(locationAttributeGroup);

            SRAttributeGroupEntityType.CreateAnnotations(sRAttributeGroup);

            SRProcessorEntityType.CreateAnnotations(sRProcessor);

            AssetAttributeChoiceSetEntityType.CreateAnnotations(assetAttributeChoiceSet);

            DeviceAttributeChoiceSetEntityType.CreateAnnotations(deviceAttributeChoiceSet);

            LocationAttributeChoiceSetEntityType.CreateAnnotations(locationAttributeChoiceSet);

            SRAttributeChoiceSetEntityType.CreateAnnotations(sRAttributeChoiceSet);

            WorkFormChoiceSetEntityType.CreateAnnotations(workFormChoiceSet);

            EmailVerificationEntityType.CreateAnnotations(emailVerification);

            MobileVerificationEntityType.CreateAnnotations(mobileVerification);

            DeletedDeviceTaskEntityType.CreateAnnotations(deletedDeviceTask);

            DeletedPMTaskEntityType.CreateAnnotations(deletedPMTask);

            DeviceFieldFormulaIncomplianceEntityType.CreateAnnotations(deviceFieldFormulaIncompliance);

            AssetAttributeEntityType.CreateAnnotations(assetAttribute);

            DeviceAttributeEntityType.CreateAnnotations(deviceAttribute);

            LocationAttributeEntityType.CreateAnnotations(locationAttribute);

            SRAttributeEntityType.CreateAnnotations(sRAttribute);

            WorkFormAttributeDefinitionEntityType.CreateAnnotations(workFormAttributeDefinition);

            AssemblyTemplateElementAttributeFileEntityType.CreateAnnotations(assemblyTemplateElementAttributeFile);

            AssetAttributeFileEntityType.CreateAnnotations(assetAttributeFile);

            AssetHistoryFileEntityType.CreateAnnotations(assetHistoryFile);

            AssetModelAttributeFileEntityType.CreateAnnotations(assetModelAttributeFile);

            DeviceAttributeFileEntityType.CreateAnnotations(deviceAttributeFile);

            DeviceHistoryFileEntityType.CreateAnnotations(deviceHistoryFile);

            LocationAttributeFileEntityType.CreateAnnotations(locationAttributeFile);

            SRAttributeFileEntityType.CreateAnnotations(sRAttributeFile);

            SRHistoryFileEntityType.CreateAnnotations(sRHistoryFile);

            WorkFormValueFileEntityType.CreateAnnotations(workFormValueFile);

            AssetCategoryEntityType.CreateAnnotations(assetCategory);

            DrawingCategoryEntityType.CreateAnnotations(drawingCategory);

            SRCategoryEntityType.CreateAnnotations(sRCategory);

            AssetStateEntityType.CreateAnnotations(assetState);

            DeviceStateEntityType.CreateAnnotations(deviceState);

            InvoiceStateEntityType.CreateAnnotations(invoiceState);

            SRStateEntityType.CreateAnnotations(sRState);

            WTStateEntityType.CreateAnnotations(wTState);

            AssetStateMachineEntityType.CreateAnnotations(assetStateMachine);

            DeviceStateMachineEntityType.CreateAnnotations(deviceStateMachine);

            InvoiceStateMachineEntityType.CreateAnnotations(invoiceStateMachine);

            SRStateMachineEntityType.CreateAnnotations(sRStateMachine);

            WTStateMachineEntityType.CreateAnnotations(wTStateMachine);

            DeviceLinkUpdateEntityType.CreateAnnotations(deviceLinkUpdate);

            EntityUpdateWithStateEntityType.CreateAnnotations(entityUpdateWithState);

            PMRuleUpdateEntityType.CreateAnnotations(pMRuleUpdate);

            DeviceLogicalStateEntityType.CreateAnnotations(deviceLogicalState);

            InventoryLogicalStateEntityType.CreateAnnotations(inventoryLogicalState);

            InvoiceLogicalStateEntityType.CreateAnnotations(invoiceLogicalState);

            SRLogicalStateEntityType.CreateAnnotations(sRLogicalState);

            WTLogicalStateEntityType.CreateAnnotations(wTLogicalState);

            AssetMachineTransitionEntityType.CreateAnnotations(assetMachineTransition);

            DeviceMachineTransitionEntityType.CreateAnnotations(deviceMachineTransition);

            InvoiceMachineTransitionEntityType.CreateAnnotations(invoiceMachineTransition);

            SRMachineTransitionEntityType.CreateAnnotations(sRMachineTransition);

            WTMachineTransitionEntityType.CreateAnnotations(wTMachineTransition);

            UserEntityType.CreateAnnotations(user);

            UserHistoryEntityType.CreateAnnotations(userHistory);

            SRTaskRuleEntityType.CreateAnnotations(sRTaskRule);

            ContractServiceTermsEntityType.CreateAnnotations(contractServiceTerms);

            PriorityServiceTermsEntityType.CreateAnnotations(priorityServiceTerms);

            AssetStateReasonEntityType.CreateAnnotations(assetStateReason);

            DeviceStateReasonEntityType.CreateAnnotations(deviceStateReason);

            InvoiceStateReasonEntityType.CreateAnnotations(invoiceStateReason);

            SRStateReasonEntityType.CreateAnnotations(sRStateReason);

            WTStateReasonEntityType.CreateAnnotations(wTStateReason);

            AssetStateUpdateRecordEntityType.CreateAnnotations(assetStateUpdateRecord);

            DeviceStateUpdateRecordEntityType.CreateAnnotations(deviceStateUpdateRecord);

            InvoiceStateUpdateRecordEntityType.CreateAnnotations(invoiceStateUpdateRecord);

            SRStateUpdateRecordEntityType.CreateAnnotations(sRStateUpdateRecord);

            WTStateUpdateRecordEntityType.CreateAnnotations(wTStateUpdateRecord);

            FormTaskEntityType.CreateAnnotations(formTask);

            ImmsTaskEntityType.CreateAnnotations(immsTask);

            DeviceTaskSetEntityType.CreateAnnotations(deviceTaskSet);

            SRFormTaskSetEntityType.CreateAnnotations(sRFormTaskSet);

            WTFormTaskSetEntityType.CreateAnnotations(wTFormTaskSet);

            ImmsTaskSetTemplateEntityType.CreateAnnotations(immsTaskSetTemplate);

            ImmsTaskTemplateEntityType.CreateAnnotations(immsTaskTemplate);

            WorkFormNativeDataEntityType.CreateAnnotations(workFormNativeData);

            WorkFormPDFDataEntityType.CreateAnnotations(workFormPDFData);

            WorkFormNativeRevisionEntityType.CreateAnnotations(workFormNativeRevision);

            WorkFormPDFRevisionEntityType.CreateAnnotations(workFormPDFRevision);

            WorkFormPowerDBRevisionEntityType.CreateAnnotations(workFormPowerDBRevision);

            ImmsEntityUpdateEntityType.CreateAnnotations(immsEntityUpdate);

            SRFormTaskEntityType.CreateAnnotations(sRFormTask);

            WTFormTaskEntityType.CreateAnnotations(wTFormTask);

            DeviceTaskEntityType.CreateAnnotations(deviceTask);

            PMTaskEntityType.CreateAnnotations(pMTask);

            DeviceTaskSetTemplateEntityType.CreateAnnotations(deviceTaskSetTemplate);

            SRFormTaskSetTemplateEntityType.CreateAnnotations(sRFormTaskSetTemplate);

            WTFormTaskSetTemplateEntityType.CreateAnnotations(wTFormTaskSetTemplate);

            DeviceTaskTemplateEntityType.CreateAnnotations(deviceTaskTemplate);

            FormTaskTemplateEntityType.CreateAnnotations(formTaskTemplate);

            DeploymentUpdateEntityType.CreateAnnotations(deploymentUpdate);

            InvoiceUpdateEntityType.CreateAnnotations(invoiceUpdate);

            SRUpdateEntityType.CreateAnnotations(sRUpdate);

            TaskUpdateEntityType.CreateAnnotations(taskUpdate);

            WTUpdateEntityType.CreateAnnotations(wTUpdate);

            SRFormTaskTemplateEntityType.CreateAnnotations(sRFormTaskTemplate);

            WTFormTaskTemplateEntityType.CreateAnnotations(wTFormTaskTemplate);

            AssetUpdateEntityType.CreateAnnotations(assetUpdate);

            DeviceUpdateEntityType.CreateAnnotations(deviceUpdate);

            DeviceTaskUpdateEntityType.CreateAnnotations(deviceTaskUpdate);

            PMTaskUpdateEntityType.CreateAnnotations(pMTaskUpdate);

            // caseListExportableQueryModel is the last entity type to be annotated.
            CaseListExportableQueryModelEntityType.CreateAnnotations(caseListExportableQueryModel);

            // Although named annotations, this dictionary holds the mapped database functions.
            // Each is keyed by the full method signature string, and the whole dictionary is
            // stored as a single model annotation below.
            var annotations = new System.Collections.Generic.Dictionary<string, Microsoft.EntityFrameworkCore.Metadata.IDbFunction>();
            // Maps the static DataContext.Highlight method to a store function named Highlight,
            // with a null schema and a TEXT return type. The method is found by reflection using
            // DeclaredOnly, Static and Public flags and an exact list of four string parameters.
            // If that method's name or parameters change, the key string, this type array and the
            // AddParameter calls must all change together.
            var function = new Microsoft.EntityFrameworkCore.Metadata.RuntimeDbFunction("LordaLin.Imms.Data.DataContext.Highlight(string,string,string,string)", (Microsoft.EntityFrameworkCore.Metadata.RuntimeModel)this, typeof(string), "Highlight", (string)null, "TEXT", typeof(LordaLin.Imms.Data.DataContext).GetMethod("Highlight", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, (System.Reflection.Binder)null, new[] { typeof(string), typeof(string), typeof(string), typeof(string) }, (System.Reflection.ParameterModifier[])null), true, false, true, false, (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null, (System.Func<System.Collections.Generic.IReadOnlyList<Microsoft.EntityFrameworkCore.Query.SqlExpressions.SqlExpression>, Microsoft.EntityFrameworkCore.Query.SqlExpressions.SqlExpression>)null);
            // Parameters are added in the method's own order: match, column, open and close. Each
            // is mapped to TEXT.
            function.AddParameter("match", typeof(string), false, "TEXT", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            function.AddParameter("column", typeof(string), false, "TEXT", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            function.AddParameter("open", typeof(string), false, "TEXT", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            function.AddParameter("close", typeof(string), false, "TEXT", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            // The dictionary key repeats the first constructor argument, so the two strings must
            // stay identical.
            annotations["LordaLin.Imms.Data.DataContext.Highlight(string,string,string,string)"] = function;
            // Maps DataContext.Snippet the same way. It uses six parameters: five strings followed
            // by an int, in that order. Reflection matches on this exact type list.
            var function0 = new Microsoft.EntityFrameworkCore.Metadata.RuntimeDbFunction("LordaLin.Imms.Data.DataContext.Snippet(string,string,string,string,string,int)", (Microsoft.EntityFrameworkCore.Metadata.RuntimeModel)this, typeof(string), "Snippet", (string)null, "TEXT", typeof(LordaLin.Imms.Data.DataContext).GetMethod("Snippet", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, (System.Reflection.Binder)null, new[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int) }, (System.Reflection.ParameterModifier[])null), true, false, true, false, (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null, (System.Func<System.Collections.Generic.IReadOnlyList<Microsoft.EntityFrameworkCore.Query.SqlExpressions.SqlExpression>, Microsoft.EntityFrameworkCore.Query.SqlExpressions.SqlExpression>)null);
            function0.AddParameter("match", typeof(string), false, "TEXT", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            function0.AddParameter("column", typeof(string), false, "TEXT", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            function0.AddParameter("open", typeof(string), false, "TEXT", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            function0.AddParameter("close", typeof(string), false, "TEXT", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            function0.AddParameter("ellipsis", typeof(string), false, "TEXT", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            // count is the only non-text parameter. The int is mapped to the INTEGER store type.
            function0.AddParameter("count", typeof(int), false, "INTEGER", (Microsoft.EntityFrameworkCore.Storage.RelationalTypeMapping)null);
            // Snippet is stored under its own signature key, next to Highlight.
            annotations["LordaLin.Imms.Data.DataContext.Snippet(string,string,string,string,string,int)"] = function0;
            ((Microsoft.EntityFrameworkCore.Infrastructure.RuntimeAnnotatableBase)this).AddAnnotation("Relational:DbFunctions", (object)annotations);
            ((Microsoft.EntityFrameworkCore.Infrastructure.RuntimeAnnotatableBase)this).AddAnnotation("ProductVersion", "10.0.15");
        }
    }
}
