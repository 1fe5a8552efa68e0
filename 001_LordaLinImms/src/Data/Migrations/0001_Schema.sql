-- Schema of a new local database: the tables, keys and indexes that the EF Core model maps
-- (generated once from the model), then the FTS5 full-text tables, each indexing the columns of
-- its table, kept in step by triggers. Runs before the code migrations (0031 on).

CREATE TABLE "ActivityCategory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ActivityCategory" PRIMARY KEY AUTOINCREMENT,
    "Billable" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Type" TEXT NULL,
    "WithoutSRWT" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "AttributeGroup" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AttributeGroup" PRIMARY KEY AUTOINCREMENT,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "OrderNum" INTEGER NOT NULL,
    "Uuid" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "AuthenticationProvider" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AuthenticationProvider" PRIMARY KEY AUTOINCREMENT,
    "Disabled" INTEGER NOT NULL,
    "ExternalUserIdHint" TEXT NULL,
    "ExternalUserIdRegex" TEXT NULL,
    "ExternalUserSystem" TEXT NULL,
    "Invisible" INTEGER NOT NULL,
    "LogoutUrl" TEXT NULL,
    "Name" TEXT NULL,
    "Order" INTEGER NOT NULL,
    "ReactivationPolicy" TEXT NULL,
    "Type" TEXT NULL,
    "UserPrompt" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "BenchmarkTimeMetric" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_BenchmarkTimeMetric" PRIMARY KEY AUTOINCREMENT,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "Type" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "ChoiceSet" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ChoiceSet" PRIMARY KEY AUTOINCREMENT,
    "Description" TEXT NULL,
    "Name" TEXT NULL,
    "Ordinal" INTEGER NOT NULL,
    "Uuid" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "CrashLog" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_CrashLog" PRIMARY KEY AUTOINCREMENT,
    "InitialCreation" TEXT NOT NULL,
    "Updated" TEXT NOT NULL,
    "NumberOfCrashes" INTEGER NOT NULL,
    "ApplicationInformation" TEXT NULL,
    "ApplicationVersion" TEXT NULL,
    "CrashData" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "DownloadJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DownloadJob" PRIMARY KEY AUTOINCREMENT,
    "Type" TEXT NOT NULL,
    "Status" INTEGER NOT NULL,
    "RecoveryType" TEXT NULL,
    "Created" TEXT NOT NULL,
    "Updated" TEXT NOT NULL,
    "Attempts" INTEGER NOT NULL,
    "EntityId" INTEGER NOT NULL,
    "FileId" INTEGER NULL,
    "Digest" BLOB NULL,
    "FileSize" INTEGER NOT NULL,
    "ErrorMessage" TEXT NULL,
    "WhatsNewAppVersion" TEXT NULL,
    "WhatsNewMediaId" TEXT NULL,
    "WhatsNewMediaUrl" TEXT NULL,
    "ZipIdDigests" TEXT NULL,
    "WorkFormDataConfigElements" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "EntityState" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_EntityState" PRIMARY KEY AUTOINCREMENT,
    "Color" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Order" INTEGER NULL,
    "RequiresReason" INTEGER NOT NULL,
    "Uuid" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "RequiredPmTaskStates" TEXT NULL,
    "RequiredWtStateIds" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "EntityUpdateGroup" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_EntityUpdateGroup" PRIMARY KEY AUTOINCREMENT,
    "Kind" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "FeedbackJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_FeedbackJob" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NOT NULL,
    "Description" TEXT NULL,
    "Files" TEXT NULL,
    "Name" TEXT NULL,
    "Status" TEXT NOT NULL,
    "Type" TEXT NOT NULL,
    "Updated" TEXT NOT NULL,
    "Ticket" TEXT NULL,
    "Labels" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "InstanceSetting" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_InstanceSetting" PRIMARY KEY AUTOINCREMENT,
    "AllowGeolocation" INTEGER NOT NULL,
    "AllowJobNumbers" INTEGER NOT NULL,
    "AllowSrDescription" INTEGER NOT NULL,
    "RequireTaskStatusReason" INTEGER NOT NULL,
    "FeedbackSetting_Defined" INTEGER NULL,
    "FeedbackSetting_Email" TEXT NULL,
    "FeedbackSetting_JiraUrl" TEXT NULL,
    "FeedbackSetting_JiraConsumerKey" TEXT NULL,
    "FeedbackSetting_JiraConsumerSecret" TEXT NULL,
    "FeedbackSetting_JiraAccessToken" TEXT NULL,
    "FeedbackSetting_JiraTokenSecret" TEXT NULL,
    "FeedbackSetting_JiraProject" TEXT NULL,
    "FeedbackSetting_JiraTicketType" TEXT NULL,
    "FeedbackSetting_JiraTicketPriority" TEXT NULL,
    "FeedbackSetting_JiraFeedbackEnabled" INTEGER NULL,
    "AssetSetting_EnforceEavValidationOnContractAdd" INTEGER NULL,
    "AssetSetting_EnforceEavValidationOnCreate" INTEGER NULL,
    "AssetSetting_EnforceEavValidationOnEdit" INTEGER NULL,
    "AssetSetting_EnforceEavValidationOnStateChange" INTEGER NULL,
    "AutodeskClientId" TEXT NULL,
    "DeviceSetting_EnforceEavValidationOnContractAdd" INTEGER NULL,
    "DeviceSetting_EnforceEavValidationOnCreate" INTEGER NULL,
    "DeviceSetting_EnforceEavValidationOnEdit" INTEGER NULL,
    "DeviceSetting_EnforceEavValidationOnStateChange" INTEGER NULL,
    "FileTypes_Defined" INTEGER NULL,
    "FileTypes_AllowContentTypes" TEXT NULL,
    "FileTypes_AllowFileExtensions" TEXT NULL,
    "FileTypes_ProhibitContentTypes" TEXT NULL,
    "FileTypes_ProhibitFileExtensions" TEXT NULL,
    "FouoSetting_Color" TEXT NULL,
    "FouoSetting_Enabled" INTEGER NULL,
    "FouoSetting_Text" TEXT NULL,
    "FouoSetting_BackgroundColor" TEXT NULL,
    "FouoSetting_PrintoutFooterText" TEXT NULL,
    "FouoSetting_DownloadWarning" TEXT NULL,
    "FouoSetting_PrintBeforeAfterDataRows" INTEGER NULL,
    "FouoSetting_AppendFilenamePrefix" INTEGER NULL,
    "FouoSetting_AppendFilenameSuffix" INTEGER NULL,
    "FouoSetting_WatermarkInApp" INTEGER NULL,
    "FouoSetting_WatermarkOnExport" INTEGER NULL,
    "RulesOfBehaviorSetting_ExpirationInMonths" INTEGER NULL,
    "RulesOfBehaviorSetting_Enabled" INTEGER NULL,
    "LotoSrCategories" TEXT NULL,
    "MicrosoftClientId" TEXT NULL,
    "MicrosoftTenant" TEXT NULL,
    "PreloadServerUrl" TEXT NULL,
    "ShowPerCategoryCaseScreens" INTEGER NOT NULL,
    "AssetModelLifetimeUsefulHours" INTEGER NULL,
    "AssetModelLifetimeServiceHours" INTEGER NULL,
    "UseNewSrCreate" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "LaborCategory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LaborCategory" PRIMARY KEY AUTOINCREMENT,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "LocalSetting" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocalSetting" PRIMARY KEY AUTOINCREMENT,
    "LastSync" INTEGER NULL,
    "LastStaticDataSync" INTEGER NULL,
    "InitialPreload" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "LocationType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocationType" PRIMARY KEY AUTOINCREMENT,
    "CanBeRoot" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "GeolocationType" TEXT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "Organization" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Organization" PRIMARY KEY AUTOINCREMENT,
    "Abbreviation" TEXT NULL,
    "Address_Defined" INTEGER NULL,
    "Address_Address1" TEXT NULL,
    "Address_Address2" TEXT NULL,
    "Address_City" TEXT NULL,
    "Address_Country" TEXT NULL,
    "Address_Region" TEXT NULL,
    "Address_Region2" TEXT NULL,
    "Address_Validated" INTEGER NULL,
    "Address_ZipCode" TEXT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "ExternalStatus" TEXT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "OrganizationStructure_Defined" INTEGER NULL,
    "OrganizationStructure_Company" TEXT NULL,
    "OrganizationStructure_Division" TEXT NULL,
    "OrganizationStructure_Number" TEXT NULL,
    "Type" TEXT NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "PaymentTerms" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PaymentTerms" PRIMARY KEY AUTOINCREMENT,
    "Name" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "PointOfContact" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PointOfContact" PRIMARY KEY AUTOINCREMENT,
    "ContactInfo_Defined" INTEGER NULL,
    "ContactInfo_Email" TEXT NULL,
    "ContactInfo_Email2" TEXT NULL,
    "ContactInfo_Fax" TEXT NULL,
    "ContactInfo_Mobile" TEXT NULL,
    "ContactInfo_Pager" TEXT NULL,
    "ContactInfo_Phone" TEXT NULL,
    "ContactInfo_TextMessage" TEXT NULL,
    "ContactInfo_WebSite" TEXT NULL,
    "FirstName" TEXT NULL,
    "LastName" TEXT NULL,
    "MiddleName" TEXT NULL,
    "Title" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "ProductionLine" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ProductionLine" PRIMARY KEY AUTOINCREMENT,
    "Description" TEXT NULL,
    "Name" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "Role" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Role" PRIMARY KEY AUTOINCREMENT,
    "ContainerRole" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "Description" TEXT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "ServerUpdateJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ServerUpdateJob" PRIMARY KEY AUTOINCREMENT,
    "Type" TEXT NOT NULL,
    "Description" TEXT NULL,
    "Created" TEXT NOT NULL,
    "Updated" TEXT NOT NULL,
    "Status" TEXT NOT NULL,
    "Attempts" INTEGER NOT NULL,
    "Conflicts" INTEGER NOT NULL,
    "ErrorMessage" TEXT NULL,
    "Strategy" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "SustainmentDeviceIdsToDelete" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SustainmentDeviceIdsToDelete" PRIMARY KEY AUTOINCREMENT,
    "DeviceToDeleteSyncId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "UnavailableBlockCategory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_UnavailableBlockCategory" PRIMARY KEY AUTOINCREMENT,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "ValueRange" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ValueRange" PRIMARY KEY AUTOINCREMENT,
    "OwnerSyncId" INTEGER NOT NULL,
    "Max" TEXT NULL,
    "Min" TEXT NULL,
    "Regex" TEXT NULL,
    "RegexMessage" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "WorkCalendar" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkCalendar" PRIMARY KEY AUTOINCREMENT,
    "TimeZoneId" TEXT NULL,
    "Weekend" TEXT NULL,
    "WorkMinutesEnd" INTEGER NOT NULL,
    "WorkMinutesStart" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL
);

CREATE TABLE "AuthenticationProviderProperty" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AuthenticationProviderProperty" PRIMARY KEY AUTOINCREMENT,
    "ProviderId" INTEGER NOT NULL,
    "Name" TEXT NOT NULL,
    "Value" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AuthenticationProviderProperty_AuthenticationProvider_ProviderId" FOREIGN KEY ("ProviderId") REFERENCES "AuthenticationProvider" ("Id") ON DELETE CASCADE
);

CREATE TABLE "Person" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Person" PRIMARY KEY AUTOINCREMENT,
    "DTYPE" TEXT NOT NULL,
    "AuthenticationProviderId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "CurrentGeolocation_Geolocation_Latitude" REAL NULL,
    "CurrentGeolocation_Geolocation_Longitude" REAL NULL,
    "CurrentGeolocation_Reported" TEXT NULL,
    "DefaultViewId" TEXT NULL,
    "IdpUserId" TEXT NULL,
    "LastLogin" TEXT NULL,
    "LoginAttempts" INTEGER NULL,
    "MobileSession_MobileApplicationId" TEXT NULL,
    "MobileSession_MobileDeviceToken" TEXT NULL,
    "Name" TEXT NULL,
    "OrganizationStructure_Defined" INTEGER NULL,
    "OrganizationStructure_Company" TEXT NULL,
    "OrganizationStructure_Division" TEXT NULL,
    "OrganizationStructure_Number" TEXT NULL,
    "PasswordModified" TEXT NULL,
    "PasswordResetAttempts" INTEGER NULL,
    "PasswordResetCreated" TEXT NULL,
    "RegistrationNotes" TEXT NULL,
    "ReleaseNotesAcknowledged" TEXT NULL,
    "RequestedById" INTEGER NULL,
    "RulesAccepted" TEXT NULL,
    "ServiceUser" INTEGER NULL,
    "Status" TEXT NULL,
    "StatusChanged" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Address_Defined" INTEGER NULL,
    "Address_Address1" TEXT NULL,
    "Address_Address2" TEXT NULL,
    "Address_City" TEXT NULL,
    "Address_Country" TEXT NULL,
    "Address_Region" TEXT NULL,
    "Address_Region2" TEXT NULL,
    "Address_Validated" INTEGER NULL,
    "Address_ZipCode" TEXT NULL,
    "AddressGeolocation_Latitude" REAL NULL,
    "AddressGeolocation_Longitude" REAL NULL,
    "ContactInfo_Defined" INTEGER NULL,
    "ContactInfo_Email" TEXT NULL,
    "ContactInfo_Email2" TEXT NULL,
    "ContactInfo_Fax" TEXT NULL,
    "ContactInfo_Mobile" TEXT NULL,
    "ContactInfo_Pager" TEXT NULL,
    "ContactInfo_Phone" TEXT NULL,
    "ContactInfo_TextMessage" TEXT NULL,
    "ContactInfo_WebSite" TEXT NULL,
    "Description" TEXT NULL,
    "FirstName" TEXT NULL,
    "FullName" TEXT NULL,
    "FullNameOnly" TEXT NULL,
    "LastName" TEXT NULL,
    "MiddleName" TEXT NULL,
    "PersonType" TEXT NULL,
    "Salutation" TEXT NULL,
    "Suffix" TEXT NULL,
    "TimeZone" TEXT NULL,
    "UseEntityTimeZone" INTEGER NOT NULL,
    CONSTRAINT "FK_Person_AuthenticationProvider_AuthenticationProviderId" FOREIGN KEY ("AuthenticationProviderId") REFERENCES "AuthenticationProvider" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Person_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Person_Person_RequestedById" FOREIGN KEY ("RequestedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Person_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "ChoiceSetValue" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ChoiceSetValue" PRIMARY KEY AUTOINCREMENT,
    "ChoiceSetId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Magnitude" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_ChoiceSetValue_ChoiceSet_ChoiceSetId" FOREIGN KEY ("ChoiceSetId") REFERENCES "ChoiceSet" ("Id") ON DELETE CASCADE
);

CREATE TABLE "LogicalState" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LogicalState" PRIMARY KEY AUTOINCREMENT,
    "Kind" TEXT NULL,
    "StateId" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_LogicalState_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE
);

CREATE TABLE "StateReason" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_StateReason" PRIMARY KEY AUTOINCREMENT,
    "Disabled" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "StateId" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_StateReason_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE
);

CREATE TABLE "LocationTypeParent" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocationTypeParent" PRIMARY KEY AUTOINCREMENT,
    "TypeId" INTEGER NOT NULL,
    "ParentId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_LocationTypeParent_LocationType_ParentId" FOREIGN KEY ("ParentId") REFERENCES "LocationType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_LocationTypeParent_LocationType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "LocationType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "OrganizationRole" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_OrganizationRole" PRIMARY KEY AUTOINCREMENT,
    "OrganizationId" INTEGER NULL,
    "Role" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_OrganizationRole_Organization_OrganizationId" FOREIGN KEY ("OrganizationId") REFERENCES "Organization" ("Id") ON DELETE CASCADE
);

CREATE TABLE "OrganizationPointOfContact" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_OrganizationPointOfContact" PRIMARY KEY AUTOINCREMENT,
    "OrganizationId" INTEGER NULL,
    "PointOfContactId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_OrganizationPointOfContact_Organization_OrganizationId" FOREIGN KEY ("OrganizationId") REFERENCES "Organization" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_OrganizationPointOfContact_PointOfContact_PointOfContactId" FOREIGN KEY ("PointOfContactId") REFERENCES "PointOfContact" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ServerUpdateDependency" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ServerUpdateDependency" PRIMARY KEY AUTOINCREMENT,
    "JobId" INTEGER NOT NULL,
    "Type" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "Reference" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ServerUpdateDependency_ServerUpdateJob_JobId" FOREIGN KEY ("JobId") REFERENCES "ServerUpdateJob" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ServerUpdatePayload" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ServerUpdatePayload" PRIMARY KEY AUTOINCREMENT,
    "JobId" INTEGER NOT NULL,
    "Type" TEXT NOT NULL,
    "Data" BLOB NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ServerUpdatePayload_ServerUpdateJob_JobId" FOREIGN KEY ("JobId") REFERENCES "ServerUpdateJob" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ServerUpdateRollbackRefresh" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ServerUpdateRollbackRefresh" PRIMARY KEY AUTOINCREMENT,
    "JobId" INTEGER NOT NULL,
    "EntityType" TEXT NOT NULL,
    "EntitySyncId" INTEGER NOT NULL,
    "ProtectedTaskSyncIds" TEXT NOT NULL,
    "Kind" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ServerUpdateRollbackRefresh_ServerUpdateJob_JobId" FOREIGN KEY ("JobId") REFERENCES "ServerUpdateJob" ("Id") ON DELETE CASCADE
);

CREATE TABLE "Holiday" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Holiday" PRIMARY KEY AUTOINCREMENT,
    "CalendarId" INTEGER NULL,
    "Description" TEXT NULL,
    "HolidayDay" INTEGER NOT NULL,
    "HolidayMinutesEnd" INTEGER NOT NULL,
    "HolidayMinutesStart" INTEGER NOT NULL,
    "HolidayMonth" INTEGER NOT NULL,
    "HolidayYear" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Holiday_WorkCalendar_CalendarId" FOREIGN KEY ("CalendarId") REFERENCES "WorkCalendar" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetIssueJobLog" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetIssueJobLog" PRIMARY KEY AUTOINCREMENT,
    "AssetCountUnique" INTEGER NOT NULL,
    "AssetIssueCreatedCount" INTEGER NOT NULL,
    "AssetIssueDeletedCount" INTEGER NOT NULL,
    "AssetModelCountUnique" INTEGER NOT NULL,
    "AssetModelManufacturerCountUnique" INTEGER NOT NULL,
    "AssetOwnerCountUnique" INTEGER NOT NULL,
    "AssetTypeCountUnique" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "DeviceCountUnique" INTEGER NOT NULL,
    "DeviceIssueCountTotal" INTEGER NOT NULL,
    "DeviceTypeCountUnique" INTEGER NOT NULL,
    "ElapsedTimeMilliseconds" INTEGER NOT NULL,
    "JobState" TEXT NULL,
    "JobType" TEXT NULL,
    "LocationCountUnique" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "ProblemCauseCountUnique" INTEGER NOT NULL,
    "RangeEnd" TEXT NULL,
    "RangeStart" TEXT NULL,
    "ResolutionCountUnique" INTEGER NOT NULL,
    "SrContractCountUnique" INTEGER NOT NULL,
    "SrCountIssues" INTEGER NOT NULL,
    "SrCountTotal" INTEGER NOT NULL,
    "SymptomCountUnique" INTEGER NOT NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Attempt" INTEGER NULL,
    "CancelRequested" INTEGER NULL,
    "CancelRequestedAt" TEXT NULL,
    "CancelRequestedById" INTEGER NULL,
    "Completed" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Created" TEXT NULL,
    "LastUpdated" TEXT NULL,
    "Messages" TEXT NULL,
    "ProcessedCount" INTEGER NULL,
    "Started" TEXT NULL,
    "Status" TEXT NULL,
    "Submitted" TEXT NULL,
    "Success" INTEGER NULL,
    CONSTRAINT "FK_AssetIssueJobLog_Person_CancelRequestedById" FOREIGN KEY ("CancelRequestedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssueJobLog_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "BudgetCategory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_BudgetCategory" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "UpdateNotes" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_BudgetCategory_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_BudgetCategory_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT
);

CREATE TABLE "ContactVerification" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContactVerification" PRIMARY KEY AUTOINCREMENT,
    "Challenge" TEXT NULL,
    "ChallengeAttempts" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Destination" TEXT NULL,
    "PersonId" INTEGER NULL,
    "PocId" INTEGER NULL,
    "State" TEXT NULL,
    "Type" TEXT NULL,
    "Updated" TEXT NULL,
    "Uuid" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ContactVerification_Person_PersonId" FOREIGN KEY ("PersonId") REFERENCES "Person" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ContactVerification_PointOfContact_PocId" FOREIGN KEY ("PocId") REFERENCES "PointOfContact" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ContractTemplateJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContractTemplateJob" PRIMARY KEY AUTOINCREMENT,
    "ContractIds" TEXT NULL,
    "TemplateId" INTEGER NULL,
    "TemplateSections" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Attempt" INTEGER NULL,
    "CancelRequested" INTEGER NULL,
    "CancelRequestedAt" TEXT NULL,
    "CancelRequestedById" INTEGER NULL,
    "Completed" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Created" TEXT NULL,
    "LastUpdated" TEXT NULL,
    "Messages" TEXT NULL,
    "ProcessedCount" INTEGER NULL,
    "Started" TEXT NULL,
    "Status" INTEGER NULL,
    "Submitted" TEXT NULL,
    "Success" INTEGER NULL,
    CONSTRAINT "FK_ContractTemplateJob_Person_CancelRequestedById" FOREIGN KEY ("CancelRequestedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ContractTemplateJob_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DefaultLeadTimeProfile" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DefaultLeadTimeProfile" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DefaultLeadTimeProfile_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DefaultLeadTimeProfile_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DesignConnectorProfile" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DesignConnectorProfile" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DesignConnectorProfile_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DesignConnectorProfile_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DeviceBulkTransitionJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceBulkTransitionJob" PRIMARY KEY AUTOINCREMENT,
    "Comment" TEXT NULL,
    "DeviceIds" TEXT NULL,
    "EffectiveTime" TEXT NULL,
    "EnforceDependencyTransition" INTEGER NOT NULL,
    "TargetStateId" INTEGER NULL,
    "Undo" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Attempt" INTEGER NULL,
    "CancelRequested" INTEGER NULL,
    "CancelRequestedAt" TEXT NULL,
    "CancelRequestedById" INTEGER NULL,
    "Completed" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Created" TEXT NULL,
    "LastUpdated" TEXT NULL,
    "Messages" TEXT NULL,
    "ProcessedCount" INTEGER NULL,
    "Started" TEXT NULL,
    "Status" INTEGER NULL,
    "Submitted" TEXT NULL,
    "Success" INTEGER NULL,
    CONSTRAINT "FK_DeviceBulkTransitionJob_EntityState_TargetStateId" FOREIGN KEY ("TargetStateId") REFERENCES "EntityState" ("Id"),
    CONSTRAINT "FK_DeviceBulkTransitionJob_Person_CancelRequestedById" FOREIGN KEY ("CancelRequestedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceBulkTransitionJob_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DeviceLinkType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceLinkType" PRIMARY KEY AUTOINCREMENT,
    "LinkByDevice" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Directed" INTEGER NOT NULL,
    "Disabled" INTEGER NOT NULL,
    "FromLabel" TEXT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "ToLabel" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_DeviceLinkType_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceLinkType_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DevicePlannedDateGeneratorJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DevicePlannedDateGeneratorJob" PRIMARY KEY AUTOINCREMENT,
    "DeviceIds" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Attempt" INTEGER NULL,
    "CancelRequested" INTEGER NULL,
    "CancelRequestedAt" TEXT NULL,
    "CancelRequestedById" INTEGER NULL,
    "Completed" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Created" TEXT NULL,
    "LastUpdated" TEXT NULL,
    "Messages" TEXT NULL,
    "ProcessedCount" INTEGER NULL,
    "Started" TEXT NULL,
    "Status" INTEGER NULL,
    "Submitted" TEXT NULL,
    "Success" INTEGER NULL,
    CONSTRAINT "FK_DevicePlannedDateGeneratorJob_Person_CancelRequestedById" FOREIGN KEY ("CancelRequestedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DevicePlannedDateGeneratorJob_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DisposalConditionCode" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DisposalConditionCode" PRIMARY KEY AUTOINCREMENT,
    "Color" INTEGER NOT NULL,
    "Compliance" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Precedence" INTEGER NULL,
    "Title" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DisposalConditionCode_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DisposalConditionCode_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "EntityStateMachine" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_EntityStateMachine" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DefaultInitialStateId" INTEGER NULL,
    "Description" TEXT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "EnforceStateDependency" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_EntityStateMachine_EntityState_DefaultInitialStateId" FOREIGN KEY ("DefaultInitialStateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityStateMachine_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityStateMachine_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "FileMetaData" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_FileMetaData" PRIMARY KEY AUTOINCREMENT,
    "ContentType" TEXT NULL,
    "Digest" BLOB NULL,
    "LastModified" TEXT NULL,
    "OriginalName" TEXT NULL,
    "Size" INTEGER NOT NULL,
    "ThumbnailGenerationFailed" INTEGER NOT NULL,
    "ThumbnailSupported" INTEGER NOT NULL,
    "UserId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_FileMetaData_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "JobNumber" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_JobNumber" PRIMARY KEY AUTOINCREMENT,
    "BusinessUnit" TEXT NULL,
    "Company" TEXT NULL,
    "CompositeJobNumber" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "CustomerId" INTEGER NULL,
    "Disabled" INTEGER NOT NULL,
    "Division" TEXT NULL,
    "Federal" INTEGER NOT NULL,
    "Job" TEXT NULL,
    "Name" TEXT NULL,
    "SubJob" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_JobNumber_Organization_CustomerId" FOREIGN KEY ("CustomerId") REFERENCES "Organization" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_JobNumber_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_JobNumber_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "Location" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Location" PRIMARY KEY AUTOINCREMENT,
    "Address_Defined" INTEGER NULL,
    "Address_Address1" TEXT NULL,
    "Address_Address2" TEXT NULL,
    "Address_City" TEXT NULL,
    "Address_Country" TEXT NULL,
    "Address_Region" TEXT NULL,
    "Address_Region2" TEXT NULL,
    "Address_Validated" INTEGER NULL,
    "Address_ZipCode" TEXT NULL,
    "Category" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Geolocation_Latitude" REAL NULL,
    "Geolocation_Longitude" REAL NULL,
    "MarkedForPurge" INTEGER NOT NULL,
    "ParentId" INTEGER NULL,
    "TypeId" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "NotPermittedAttributesWithValues" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "ChildrenCount" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "FullPathName" TEXT NULL,
    "MaterializedPath_Path" TEXT NULL,
    "Name" TEXT NULL,
    "SortFullPathName" TEXT NULL,
    "SortName" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_Location_LocationType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "LocationType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Location_Location_ParentId" FOREIGN KEY ("ParentId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Location_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Location_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "OrganizationUser" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_OrganizationUser" PRIMARY KEY AUTOINCREMENT,
    "OrganizationId" INTEGER NOT NULL,
    "UserId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_OrganizationUser_Organization_OrganizationId" FOREIGN KEY ("OrganizationId") REFERENCES "Organization" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_OrganizationUser_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id") ON DELETE CASCADE
);

CREATE TABLE "Permission" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Permission" PRIMARY KEY AUTOINCREMENT,
    "Category" TEXT NULL,
    "ContainerRequired" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "DisplayName" TEXT NULL,
    "Entity" TEXT NULL,
    "Grouping" TEXT NULL,
    "Mode" TEXT NULL,
    "PersistenceEntity" TEXT NULL,
    "Scope" TEXT NULL,
    "SingleMode" INTEGER NOT NULL,
    "SubCategory" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Permission_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Permission_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "PersonHistory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PersonHistory" PRIMARY KEY AUTOINCREMENT,
    "DTYPE" TEXT NOT NULL,
    "AuthenticationProviderId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Name" TEXT NULL,
    "RulesAccepted" TEXT NULL,
    "Status" TEXT NULL,
    "UserId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Address_Defined" INTEGER NULL,
    "Address_Address1" TEXT NULL,
    "Address_Address2" TEXT NULL,
    "Address_City" TEXT NULL,
    "Address_Country" TEXT NULL,
    "Address_Region" TEXT NULL,
    "Address_Region2" TEXT NULL,
    "Address_Validated" INTEGER NULL,
    "Address_ZipCode" TEXT NULL,
    "AddressGeolocation_Latitude" REAL NULL,
    "AddressGeolocation_Longitude" REAL NULL,
    "ContactInfo_Defined" INTEGER NULL,
    "ContactInfo_Email" TEXT NULL,
    "ContactInfo_Email2" TEXT NULL,
    "ContactInfo_Fax" TEXT NULL,
    "ContactInfo_Mobile" TEXT NULL,
    "ContactInfo_Pager" TEXT NULL,
    "ContactInfo_Phone" TEXT NULL,
    "ContactInfo_TextMessage" TEXT NULL,
    "ContactInfo_WebSite" TEXT NULL,
    "Description" TEXT NULL,
    "FirstName" TEXT NULL,
    "FullName" TEXT NULL,
    "FullNameOnly" TEXT NULL,
    "LastName" TEXT NULL,
    "MiddleName" TEXT NULL,
    "PersonType" TEXT NULL,
    "Salutation" TEXT NULL,
    "Suffix" TEXT NULL,
    "TimeZone" TEXT NULL,
    "UseEntityTimeZone" INTEGER NOT NULL,
    CONSTRAINT "FK_PersonHistory_AuthenticationProvider_AuthenticationProviderId" FOREIGN KEY ("AuthenticationProviderId") REFERENCES "AuthenticationProvider" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PersonHistory_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PersonHistory_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PowerDBDeviceGuid" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PowerDBDeviceGuid" PRIMARY KEY AUTOINCREMENT,
    "AssetDeleteAttempt" TEXT NULL,
    "AssetDeletedSuccessfully" INTEGER NOT NULL,
    "Completed" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DeviceGuid" TEXT NOT NULL,
    "FormGuid" TEXT NOT NULL,
    "PowerDbAssetGuid" TEXT NOT NULL,
    "PowerDbResultGuid" TEXT NULL,
    "ResultDeleteAttempt" TEXT NULL,
    "ResultDeletedSuccessfully" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_PowerDBDeviceGuid_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "ProblemCause" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ProblemCause" PRIMARY KEY AUTOINCREMENT,
    "Approved" TEXT NULL,
    "ApprovedById" INTEGER NULL,
    "Category" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "LastModified" TEXT NULL,
    "Order" INTEGER NULL,
    "ParentId" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "ChildrenCount" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "FullPathName" TEXT NULL,
    "MaterializedPath_Path" TEXT NULL,
    "Name" TEXT NULL,
    "SortFullPathName" TEXT NULL,
    "SortName" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_ProblemCause_Person_ApprovedById" FOREIGN KEY ("ApprovedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ProblemCause_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ProblemCause_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ProblemCause_ProblemCause_ParentId" FOREIGN KEY ("ParentId") REFERENCES "ProblemCause" ("Id") ON DELETE SET NULL
);

CREATE TABLE "ProductionCell" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ProductionCell" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "ProductionLineId" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ProductionCell_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ProductionCell_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ProductionCell_ProductionLine_ProductionLineId" FOREIGN KEY ("ProductionLineId") REFERENCES "ProductionLine" ("Id") ON DELETE CASCADE
);

CREATE TABLE "RequestLog" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_RequestLog" PRIMARY KEY AUTOINCREMENT,
    "Body" TEXT NULL,
    "Date" TEXT NULL,
    "FailureReason" TEXT NULL,
    "Headers" TEXT NULL,
    "IpAddress" TEXT NULL,
    "Method" TEXT NULL,
    "Path" TEXT NULL,
    "Source" TEXT NULL,
    "Successful" INTEGER NOT NULL,
    "UserId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_RequestLog_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "Resolution" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Resolution" PRIMARY KEY AUTOINCREMENT,
    "Approved" TEXT NULL,
    "ApprovedById" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Resolution_Person_ApprovedById" FOREIGN KEY ("ApprovedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Resolution_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Resolution_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "SRDefaultNotification" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRDefaultNotification" PRIMARY KEY AUTOINCREMENT,
    "UserId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRDefaultNotification_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRLinkType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRLinkType" PRIMARY KEY AUTOINCREMENT,
    "Order" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Directed" INTEGER NOT NULL,
    "Disabled" INTEGER NOT NULL,
    "FromLabel" TEXT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "ToLabel" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_SRLinkType_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRLinkType_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "SupplyConditionCode" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SupplyConditionCode" PRIMARY KEY AUTOINCREMENT,
    "Color" INTEGER NOT NULL,
    "Compliance" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Precedence" INTEGER NULL,
    "Title" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SupplyConditionCode_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SupplyConditionCode_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "Symptom" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Symptom" PRIMARY KEY AUTOINCREMENT,
    "Approved" TEXT NULL,
    "ApprovedById" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "GroupLabel" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Minutes" INTEGER NULL,
    "Order" INTEGER NULL,
    "ParentId" INTEGER NULL,
    "Severity" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "ChildrenCount" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "FullPathName" TEXT NULL,
    "MaterializedPath_Path" TEXT NULL,
    "Name" TEXT NULL,
    "SortFullPathName" TEXT NULL,
    "SortName" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_Symptom_Person_ApprovedById" FOREIGN KEY ("ApprovedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Symptom_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Symptom_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Symptom_Symptom_ParentId" FOREIGN KEY ("ParentId") REFERENCES "Symptom" ("Id") ON DELETE SET NULL
);

CREATE TABLE "TaskStatusReason" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskStatusReason" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Status" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskStatusReason_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_TaskStatusReason_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "TaskTemplateType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskTemplateType" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_TaskTemplateType_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_TaskTemplateType_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "UnavailableScheduleBlock" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_UnavailableScheduleBlock" PRIMARY KEY AUTOINCREMENT,
    "AssigneeId" INTEGER NULL,
    "CategoryId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "EndDateTime" TEXT NULL,
    "StartDateTime" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_UnavailableScheduleBlock_Person_AssigneeId" FOREIGN KEY ("AssigneeId") REFERENCES "Person" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_UnavailableScheduleBlock_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_UnavailableScheduleBlock_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_UnavailableScheduleBlock_UnavailableBlockCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "UnavailableBlockCategory" ("Id") ON DELETE CASCADE
);

CREATE TABLE "UserPermission" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_UserPermission" PRIMARY KEY AUTOINCREMENT,
    "Entity" TEXT NULL,
    "Global" INTEGER NOT NULL,
    "Mode" TEXT NULL,
    "UserId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_UserPermission_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id") ON DELETE CASCADE
);

CREATE TABLE "UserRole" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_UserRole" PRIMARY KEY AUTOINCREMENT,
    "ContainerId" INTEGER NULL,
    "RoleId" INTEGER NULL,
    "UserId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_UserRole_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_UserRole_Role_RoleId" FOREIGN KEY ("RoleId") REFERENCES "Role" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormCategory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormCategory" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Type" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormCategory_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkFormCategory_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssetIssueJobLogEntity" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetIssueJobLogEntity" PRIMARY KEY AUTOINCREMENT,
    "AssetIssueJobLogId" INTEGER NULL,
    "Entity" INTEGER NULL,
    "EntityType" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssetIssueJobLogEntity_AssetIssueJobLog_AssetIssueJobLogId" FOREIGN KEY ("AssetIssueJobLogId") REFERENCES "AssetIssueJobLog" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DefaultLeadTimeProfileRule" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DefaultLeadTimeProfileRule" PRIMARY KEY AUTOINCREMENT,
    "FromStateId" INTEGER NULL,
    "LeadTimeDays" INTEGER NOT NULL,
    "LeadTimeProfileId" INTEGER NULL,
    "ToStateId" INTEGER NULL,
    "Type" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DefaultLeadTimeProfileRule_DefaultLeadTimeProfile_LeadTimeProfileId" FOREIGN KEY ("LeadTimeProfileId") REFERENCES "DefaultLeadTimeProfile" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DefaultLeadTimeProfileRule_EntityState_FromStateId" FOREIGN KEY ("FromStateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DefaultLeadTimeProfileRule_EntityState_ToStateId" FOREIGN KEY ("ToStateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceStateDependency" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceStateDependency" PRIMARY KEY AUTOINCREMENT,
    "ChildLifeCycleId" INTEGER NULL,
    "ChildStateId" INTEGER NULL,
    "ParentLifeCycleId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "Type" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceStateDependency_EntityStateMachine_ChildLifeCycleId" FOREIGN KEY ("ChildLifeCycleId") REFERENCES "EntityStateMachine" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceStateDependency_EntityStateMachine_ParentLifeCycleId" FOREIGN KEY ("ParentLifeCycleId") REFERENCES "EntityStateMachine" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceStateDependency_EntityState_ChildStateId" FOREIGN KEY ("ChildStateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceStateDependency_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceStateDeviceStateMachineLink" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceStateDeviceStateMachineLink" PRIMARY KEY AUTOINCREMENT,
    "IncludeWorkProgressReport" INTEGER NOT NULL,
    "LifeCycleId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceStateDeviceStateMachineLink_EntityStateMachine_LifeCycleId" FOREIGN KEY ("LifeCycleId") REFERENCES "EntityStateMachine" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceStateDeviceStateMachineLink_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE
);

CREATE TABLE "EavAttribute" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_EavAttribute" PRIMARY KEY AUTOINCREMENT,
    "BoolNo" TEXT NULL,
    "BoolYes" TEXT NULL,
    "BoundToId" INTEGER NULL,
    "Datatype" TEXT NULL,
    "DateFormat" TEXT NULL,
    "Description" TEXT NULL,
    "FilterById" INTEGER NULL,
    "FloatFormat" TEXT NULL,
    "Format" TEXT NULL,
    "GroupId" INTEGER NULL,
    "Height" INTEGER NULL,
    "InlineImage" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Max" TEXT NULL,
    "MaxLength" INTEGER NULL,
    "Min" TEXT NULL,
    "MultiInstance" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "Order" INTEGER NULL,
    "OrdinalChoice" INTEGER NOT NULL,
    "ReadPermissionId" INTEGER NULL,
    "Regex" TEXT NULL,
    "RegexMessage" TEXT NULL,
    "ShowEmpty" INTEGER NOT NULL,
    "Time24Hours" INTEGER NOT NULL,
    "UpdatePermissionId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Width" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "Global" INTEGER NULL,
    "FieldPath" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_EavAttribute_AttributeGroup_GroupId" FOREIGN KEY ("GroupId") REFERENCES "AttributeGroup" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EavAttribute_EavAttribute_BoundToId" FOREIGN KEY ("BoundToId") REFERENCES "EavAttribute" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EavAttribute_EavAttribute_FilterById" FOREIGN KEY ("FilterById") REFERENCES "EavAttribute" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EavAttribute_Permission_ReadPermissionId" FOREIGN KEY ("ReadPermissionId") REFERENCES "Permission" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EavAttribute_Permission_UpdatePermissionId" FOREIGN KEY ("UpdatePermissionId") REFERENCES "Permission" ("Id") ON DELETE SET NULL
);

CREATE TABLE "EntityCategory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_EntityCategory" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "MachineId" INTEGER NULL,
    "Type" TEXT NULL,
    "BillingType" TEXT NULL,
    "CreatedManually" INTEGER NULL,
    "EnforceBudgetFunding" INTEGER NULL,
    "EstimateColumnOffset" INTEGER NULL,
    "EstimateFieldName" TEXT NULL,
    "EstimateLookupType" TEXT NULL,
    "EstimateRowOffset" INTEGER NULL,
    "EstimateType" TEXT NULL,
    "EstimateWorksheetName" TEXT NULL,
    "IncludeMetrics" INTEGER NULL,
    "Order" INTEGER NULL,
    "PermissionId" INTEGER NULL,
    "RequireBudget" INTEGER NULL,
    "SRCategory_Type" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_EntityCategory_EntityStateMachine_MachineId" FOREIGN KEY ("MachineId") REFERENCES "EntityStateMachine" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityCategory_Permission_PermissionId" FOREIGN KEY ("PermissionId") REFERENCES "Permission" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityCategory_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityCategory_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "MachineTransition" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_MachineTransition" PRIMARY KEY AUTOINCREMENT,
    "Disabled" INTEGER NOT NULL,
    "MachineId" INTEGER NULL,
    "Name" TEXT NULL,
    "PermissionId" INTEGER NULL,
    "Rebuild" INTEGER NOT NULL,
    "SourceId" INTEGER NULL,
    "TargetId" INTEGER NULL,
    "Undo" INTEGER NOT NULL,
    "UndoTransitionId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_MachineTransition_EntityStateMachine_MachineId" FOREIGN KEY ("MachineId") REFERENCES "EntityStateMachine" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_MachineTransition_EntityState_SourceId" FOREIGN KEY ("SourceId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_MachineTransition_EntityState_TargetId" FOREIGN KEY ("TargetId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_MachineTransition_MachineTransition_UndoTransitionId" FOREIGN KEY ("UndoTransitionId") REFERENCES "MachineTransition" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_MachineTransition_Permission_PermissionId" FOREIGN KEY ("PermissionId") REFERENCES "Permission" ("Id") ON DELETE CASCADE
);

CREATE TABLE "RolePermission" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_RolePermission" PRIMARY KEY AUTOINCREMENT,
    "RoleId" INTEGER NULL,
    "PermissionId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_RolePermission_Permission_PermissionId" FOREIGN KEY ("PermissionId") REFERENCES "Permission" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_RolePermission_Role_RoleId" FOREIGN KEY ("RoleId") REFERENCES "Role" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ProductionCellPerson" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ProductionCellPerson" PRIMARY KEY AUTOINCREMENT,
    "AssigneeId" INTEGER NULL,
    "ProductionCellId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ProductionCellPerson_Person_AssigneeId" FOREIGN KEY ("AssigneeId") REFERENCES "Person" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ProductionCellPerson_ProductionCell_ProductionCellId" FOREIGN KEY ("ProductionCellId") REFERENCES "ProductionCell" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRDefaultNotificationEvent" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRDefaultNotificationEvent" PRIMARY KEY AUTOINCREMENT,
    "Event" TEXT NULL,
    "NotificationId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRDefaultNotificationEvent_SRDefaultNotification_NotificationId" FOREIGN KEY ("NotificationId") REFERENCES "SRDefaultNotification" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRDefaultNotificationState" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRDefaultNotificationState" PRIMARY KEY AUTOINCREMENT,
    "NotificationId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRDefaultNotificationState_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRDefaultNotificationState_SRDefaultNotification_NotificationId" FOREIGN KEY ("NotificationId") REFERENCES "SRDefaultNotification" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRDefaultNotificationStateReason" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRDefaultNotificationStateReason" PRIMARY KEY AUTOINCREMENT,
    "NotificationId" INTEGER NULL,
    "ReasonId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRDefaultNotificationStateReason_SRDefaultNotification_NotificationId" FOREIGN KEY ("NotificationId") REFERENCES "SRDefaultNotification" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRDefaultNotificationStateReason_StateReason_ReasonId" FOREIGN KEY ("ReasonId") REFERENCES "StateReason" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetConditionCode" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetConditionCode" PRIMARY KEY AUTOINCREMENT,
    "Compliance" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "DisposalConditionCodeId" INTEGER NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "SupplyConditionCodeId" INTEGER NULL,
    "Title" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Usability" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssetConditionCode_DisposalConditionCode_DisposalConditionCodeId" FOREIGN KEY ("DisposalConditionCodeId") REFERENCES "DisposalConditionCode" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetConditionCode_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetConditionCode_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetConditionCode_SupplyConditionCode_SupplyConditionCodeId" FOREIGN KEY ("SupplyConditionCodeId") REFERENCES "SupplyConditionCode" ("Id") ON DELETE SET NULL
);

CREATE TABLE "ProductionCellTaskTemplateType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ProductionCellTaskTemplateType" PRIMARY KEY AUTOINCREMENT,
    "ProductionCellId" INTEGER NULL,
    "TaskTemplateTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ProductionCellTaskTemplateType_ProductionCell_ProductionCellId" FOREIGN KEY ("ProductionCellId") REFERENCES "ProductionCell" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ProductionCellTaskTemplateType_TaskTemplateType_TaskTemplateTypeId" FOREIGN KEY ("TaskTemplateTypeId") REFERENCES "TaskTemplateType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "AttributeId" INTEGER NULL,
    "Disabled" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Magnitude" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_AttributeChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceAttributeLocationType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAttributeLocationType" PRIMARY KEY AUTOINCREMENT,
    "LocationTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "WidgetOrder" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceAttributeLocationType_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id"),
    CONSTRAINT "FK_DeviceAttributeLocationType_LocationType_LocationTypeId" FOREIGN KEY ("LocationTypeId") REFERENCES "LocationType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "LocationAttributeDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocationAttributeDatetime" PRIMARY KEY AUTOINCREMENT,
    "LocationId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_LocationAttributeDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_LocationAttributeDatetime_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE
);

CREATE TABLE "LocationAttributeDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocationAttributeDouble" PRIMARY KEY AUTOINCREMENT,
    "LocationId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_LocationAttributeDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_LocationAttributeDouble_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE
);

CREATE TABLE "LocationAttributeLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocationAttributeLong" PRIMARY KEY AUTOINCREMENT,
    "LocationId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_LocationAttributeLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_LocationAttributeLong_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE
);

CREATE TABLE "LocationAttributeString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocationAttributeString" PRIMARY KEY AUTOINCREMENT,
    "LocationId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_LocationAttributeString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_LocationAttributeString_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetType" PRIMARY KEY AUTOINCREMENT,
    "BudgetCategoryId" INTEGER NULL,
    "CategoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_AssetType_BudgetCategory_BudgetCategoryId" FOREIGN KEY ("BudgetCategoryId") REFERENCES "BudgetCategory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetType_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetType_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetType_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "Contract" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Contract" PRIMARY KEY AUTOINCREMENT,
    "AllowBilling" INTEGER NOT NULL,
    "AllowNonCustomerJobNumbers" INTEGER NOT NULL,
    "CalculateTaskSchedule" INTEGER NOT NULL,
    "CalendarId" INTEGER NULL,
    "ContractingAgentId" INTEGER NULL,
    "ContractorId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "CustomerId" INTEGER NULL,
    "DefaultCategoryId" INTEGER NULL,
    "DefaultJobNumberId" INTEGER NULL,
    "Description" TEXT NULL,
    "DisableAllNotifications" INTEGER NOT NULL,
    "Disabled" INTEGER NOT NULL,
    "EditingGracePeriod" INTEGER NULL,
    "EndDate" TEXT NULL,
    "IncludeWorkProgressReport" INTEGER NOT NULL,
    "InvoiceStateMachineId" INTEGER NULL,
    "LastModified" TEXT NULL,
    "LimitActivityAssignees" INTEGER NOT NULL,
    "ManagerId" INTEGER NULL,
    "Name" TEXT NULL,
    "Number" TEXT NULL,
    "PastDueInterval" INTEGER NULL,
    "PastDueNearDueTime" INTEGER NULL,
    "PastDueStartTime" INTEGER NULL,
    "RequestableAccess" INTEGER NOT NULL,
    "SrExternalNumber" TEXT NULL,
    "SrTaskRuleGenerations" INTEGER NOT NULL,
    "StartDate" TEXT NULL,
    "Status" TEXT NULL,
    "Template" INTEGER NOT NULL,
    "TrackBillableLabor" INTEGER NOT NULL,
    "TrackMaterialUsage" INTEGER NOT NULL,
    "TrackMiscellaneousExpenses" INTEGER NOT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Contract_EntityCategory_DefaultCategoryId" FOREIGN KEY ("DefaultCategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Contract_EntityStateMachine_InvoiceStateMachineId" FOREIGN KEY ("InvoiceStateMachineId") REFERENCES "EntityStateMachine" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Contract_JobNumber_DefaultJobNumberId" FOREIGN KEY ("DefaultJobNumberId") REFERENCES "JobNumber" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Contract_Organization_ContractingAgentId" FOREIGN KEY ("ContractingAgentId") REFERENCES "Organization" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Contract_Organization_ContractorId" FOREIGN KEY ("ContractorId") REFERENCES "Organization" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Contract_Organization_CustomerId" FOREIGN KEY ("CustomerId") REFERENCES "Organization" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Contract_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Contract_Person_ManagerId" FOREIGN KEY ("ManagerId") REFERENCES "Person" ("Id"),
    CONSTRAINT "FK_Contract_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Contract_WorkCalendar_CalendarId" FOREIGN KEY ("CalendarId") REFERENCES "WorkCalendar" ("Id") ON DELETE SET NULL
);

CREATE TABLE "SRCategoryFieldBehavior" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRCategoryFieldBehavior" PRIMARY KEY AUTOINCREMENT,
    "Behavior" TEXT NOT NULL,
    "CategoryId" INTEGER NOT NULL,
    "Field" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRCategoryFieldBehavior_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRCategorySymptom" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRCategorySymptom" PRIMARY KEY AUTOINCREMENT,
    "CategoryId" INTEGER NOT NULL,
    "SymptomId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRCategorySymptom_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRCategorySymptom_Symptom_SymptomId" FOREIGN KEY ("SymptomId") REFERENCES "Symptom" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AttributeChoiceFilter" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AttributeChoiceFilter" PRIMARY KEY AUTOINCREMENT,
    "FilterById" INTEGER NOT NULL,
    "FilteredId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AttributeChoiceFilter_AttributeChoice_FilterById" FOREIGN KEY ("FilterById") REFERENCES "AttributeChoice" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AttributeChoiceFilter_AttributeChoice_FilteredId" FOREIGN KEY ("FilteredId") REFERENCES "AttributeChoice" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceAttributeConditionChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAttributeConditionChoice" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "WidgetOrder" INTEGER NOT NULL,
    "ChoiceId" INTEGER NULL,
    CONSTRAINT "FK_DeviceAttributeConditionChoice_AttributeChoice_ChoiceId" FOREIGN KEY ("ChoiceId") REFERENCES "AttributeChoice" ("Id"),
    CONSTRAINT "FK_DeviceAttributeConditionChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id")
);

CREATE TABLE "DeviceAttributeLocationChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAttributeLocationChoice" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "WidgetOrder" INTEGER NOT NULL,
    "ChoiceId" INTEGER NULL,
    CONSTRAINT "FK_DeviceAttributeLocationChoice_AttributeChoice_ChoiceId" FOREIGN KEY ("ChoiceId") REFERENCES "AttributeChoice" ("Id"),
    CONSTRAINT "FK_DeviceAttributeLocationChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id")
);

CREATE TABLE "LocationAttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocationAttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "LocationId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_LocationAttributeChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_LocationAttributeChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_LocationAttributeChoice_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE
);

CREATE TABLE "LocationTypeAttribute" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocationTypeAttribute" PRIMARY KEY AUTOINCREMENT,
    "LocationTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Behavior" TEXT NULL,
    "ChoiceDefaultValueId" INTEGER NULL,
    "DefaultFileId" INTEGER NULL,
    "DefaultValue" TEXT NULL,
    "Formula" TEXT NULL,
    "InstanceCountMax" INTEGER NULL,
    "LastModified" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_LocationTypeAttribute_AttributeChoice_ChoiceDefaultValueId" FOREIGN KEY ("ChoiceDefaultValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_LocationTypeAttribute_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_LocationTypeAttribute_FileMetaData_DefaultFileId" FOREIGN KEY ("DefaultFileId") REFERENCES "FileMetaData" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_LocationTypeAttribute_LocationType_LocationTypeId" FOREIGN KEY ("LocationTypeId") REFERENCES "LocationType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ValueRangeAttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ValueRangeAttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "ValueRangeId" INTEGER NOT NULL,
    "ChoiceId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ValueRangeAttributeChoice_AttributeChoice_ChoiceId" FOREIGN KEY ("ChoiceId") REFERENCES "AttributeChoice" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ValueRangeAttributeChoice_ValueRange_ValueRangeId" FOREIGN KEY ("ValueRangeId") REFERENCES "ValueRange" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetModel" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetModel" PRIMARY KEY AUTOINCREMENT,
    "AvgPrice_Amount" TEXT NULL,
    "AvgPrice_Currency" TEXT NULL,
    "ClearName" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "EndOfSales" TEXT NULL,
    "EndOfSupport" TEXT NULL,
    "InsCost_Amount" TEXT NULL,
    "InsCost_Currency" TEXT NULL,
    "LastModified" TEXT NULL,
    "ManufacturerId" INTEGER NULL,
    "ModelDimensions_Defined" INTEGER NULL,
    "ModelDimensions_Height" REAL NULL,
    "ModelDimensions_Length" REAL NULL,
    "ModelDimensions_Units" TEXT NULL,
    "ModelDimensions_Width" REAL NULL,
    "ModelWeight_Units" TEXT NULL,
    "ModelWeight_Value" REAL NULL,
    "Name" TEXT NULL,
    "ServiceLifetime" INTEGER NULL,
    "Since" TEXT NULL,
    "TypeId" INTEGER NULL,
    "UpdateNotes" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "UsefulLifetime" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Warranty" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "PerSKUAmount" TEXT NULL,
    "PerSKUUnits" TEXT NULL,
    "SkuDimensions_Defined" INTEGER NULL,
    "SkuDimensions_Height" REAL NULL,
    "SkuDimensions_Length" REAL NULL,
    "SkuDimensions_Units" TEXT NULL,
    "SkuDimensions_Width" REAL NULL,
    "SkuMeasureCategory" TEXT NULL,
    "SkuNumber" TEXT NULL,
    "SkuType" TEXT NULL,
    "SkuWeight_Units" TEXT NULL,
    "SkuWeight_Value" REAL NULL,
    "Upc" TEXT NULL,
    CONSTRAINT "FK_AssetModel_AssetType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "AssetType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetModel_Organization_ManufacturerId" FOREIGN KEY ("ManufacturerId") REFERENCES "Organization" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetModel_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetModel_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssetTypeAttribute" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetTypeAttribute" PRIMARY KEY AUTOINCREMENT,
    "AssetTypeId" INTEGER NULL,
    "ValueOwner" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Behavior" TEXT NULL,
    "ChoiceDefaultValueId" INTEGER NULL,
    "DefaultFileId" INTEGER NULL,
    "DefaultValue" TEXT NULL,
    "Formula" TEXT NULL,
    "InstanceCountMax" INTEGER NULL,
    "LastModified" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_AssetTypeAttribute_AssetType_AssetTypeId" FOREIGN KEY ("AssetTypeId") REFERENCES "AssetType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetTypeAttribute_AttributeChoice_ChoiceDefaultValueId" FOREIGN KEY ("ChoiceDefaultValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetTypeAttribute_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetTypeAttribute_FileMetaData_DefaultFileId" FOREIGN KEY ("DefaultFileId") REFERENCES "FileMetaData" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssetAttributeContract" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetAttributeContract" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "ContractId" INTEGER NULL,
    CONSTRAINT "FK_AssetAttributeContract_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_AssetAttributeContract_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AutoProcessor" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AutoProcessor" PRIMARY KEY AUTOINCREMENT,
    "Active" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Name" TEXT NULL,
    "Rank" INTEGER NOT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "ContractId" INTEGER NULL,
    "ContractTemplate" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AutoProcessor_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AutoProcessor_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AutoProcessor_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "ContractDefaultAssignee" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContractDefaultAssignee" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "UserId" INTEGER NULL,
    CONSTRAINT "FK_ContractDefaultAssignee_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ContractDefaultAssignee_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id")
);

CREATE TABLE "ContractFormTemplate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContractFormTemplate" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NOT NULL,
    "FileMetaDataId" INTEGER NULL,
    "FileName" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ContractFormTemplate_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ContractFormTemplate_FileMetaData_FileMetaDataId" FOREIGN KEY ("FileMetaDataId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ContractJobNumber" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContractJobNumber" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NOT NULL,
    "JobNumberId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ContractJobNumber_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ContractJobNumber_JobNumber_JobNumberId" FOREIGN KEY ("JobNumberId") REFERENCES "JobNumber" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ContractLocation" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContractLocation" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NOT NULL,
    "LocationId" INTEGER NOT NULL,
    "DefaultJobNumberId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ContractLocation_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ContractLocation_JobNumber_DefaultJobNumberId" FOREIGN KEY ("DefaultJobNumberId") REFERENCES "JobNumber" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ContractLocation_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ContractPrintoutTemplate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContractPrintoutTemplate" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "Entity" TEXT NULL,
    "FileMetaDataId" INTEGER NULL,
    "Name" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ContractPrintoutTemplate_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ContractPrintoutTemplate_FileMetaData_FileMetaDataId" FOREIGN KEY ("FileMetaDataId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ContractSRTemplate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContractSRTemplate" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "DatePattern" TEXT NULL,
    "Length" INTEGER NOT NULL,
    "SrPattern" TEXT NULL,
    "Start" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ContractSRTemplate_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ContractTemplateLink" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContractTemplateLink" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "Inactive" INTEGER NOT NULL,
    "LastApplied" TEXT NULL,
    "Section" TEXT NULL,
    "TemplateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ContractTemplateLink_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ContractTemplateLink_Contract_TemplateId" FOREIGN KEY ("TemplateId") REFERENCES "Contract" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeletedSR" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeletedSR" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "Number" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Deleted" TEXT NULL,
    "DeletedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_DeletedSR_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeletedSR_Person_DeletedById" FOREIGN KEY ("DeletedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DeviceAttributeContract" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAttributeContract" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "ContractId" INTEGER NULL,
    CONSTRAINT "FK_DeviceAttributeContract_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_DeviceAttributeContract_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "LocationAttributeContract" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LocationAttributeContract" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "ContractId" INTEGER NULL,
    CONSTRAINT "FK_LocationAttributeContract_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_LocationAttributeContract_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PMPlan" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMPlan" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DaysInterval" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_PMPlan_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMPlan_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_PMPlan_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "PrintoutRecipient" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PrintoutRecipient" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "Entity" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "UserId" INTEGER NULL,
    CONSTRAINT "FK_PrintoutRecipient_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PrintoutRecipient_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id")
);

CREATE TABLE "Priority" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Priority" PRIMARY KEY AUTOINCREMENT,
    "AcknowledgeRealThreshold" INTEGER NULL,
    "AcknowledgeRealWarning" INTEGER NULL,
    "AcknowledgeWorkThreshold" INTEGER NULL,
    "AcknowledgeWorkWarning" INTEGER NULL,
    "Color" INTEGER NOT NULL,
    "ContractId" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "InitialResponseRealThreshold" INTEGER NULL,
    "InitialResponseRealWarning" INTEGER NULL,
    "InitialResponseWorkThreshold" INTEGER NULL,
    "InitialResponseWorkWarning" INTEGER NULL,
    "LastModified" TEXT NULL,
    "Metric5RealThreshold" INTEGER NULL,
    "Metric5RealWarning" INTEGER NULL,
    "Metric5WorkThreshold" INTEGER NULL,
    "Metric5WorkWarning" INTEGER NULL,
    "Metric6RealThreshold" INTEGER NULL,
    "Metric6RealWarning" INTEGER NULL,
    "Metric6WorkThreshold" INTEGER NULL,
    "Metric6WorkWarning" INTEGER NULL,
    "Metric7RealThreshold" INTEGER NULL,
    "Metric7RealWarning" INTEGER NULL,
    "Metric7WorkThreshold" INTEGER NULL,
    "Metric7WorkWarning" INTEGER NULL,
    "Metric8RealThreshold" INTEGER NULL,
    "Metric8RealWarning" INTEGER NULL,
    "Metric8WorkThreshold" INTEGER NULL,
    "Metric8WorkWarning" INTEGER NULL,
    "Multiplier" INTEGER NULL,
    "Name" TEXT NULL,
    "OnSiteRealThreshold" INTEGER NULL,
    "OnSiteRealWarning" INTEGER NULL,
    "OnSiteWorkThreshold" INTEGER NULL,
    "OnSiteWorkWarning" INTEGER NULL,
    "PriorityEnum" TEXT NULL,
    "PriorityNum" INTEGER NOT NULL,
    "ResolutionRealThreshold" INTEGER NULL,
    "ResolutionRealWarning" INTEGER NULL,
    "ResolutionWorkThreshold" INTEGER NULL,
    "ResolutionWorkWarning" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Priority_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ServiceBudget" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ServiceBudget" PRIMARY KEY AUTOINCREMENT,
    "Allotted_Amount" TEXT NULL,
    "Allotted_Currency" TEXT NULL,
    "ContractId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "End" TEXT NULL,
    "Name" TEXT NULL,
    "Number" TEXT NULL,
    "Start" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ServiceBudget_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ServiceBudget_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_ServiceBudget_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT
);

CREATE TABLE "SmsContractNotificationRule" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SmsContractNotificationRule" PRIMARY KEY AUTOINCREMENT,
    "Assignee" INTEGER NOT NULL,
    "ContractId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Creator" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "NotificationTime" TEXT NULL,
    "OnCall" INTEGER NOT NULL,
    "Order" INTEGER NULL,
    "PersonId" INTEGER NULL,
    "PriorityEnum" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Watcher" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SmsContractNotificationRule_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SmsContractNotificationRule_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_SmsContractNotificationRule_Person_PersonId" FOREIGN KEY ("PersonId") REFERENCES "Person" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SmsContractNotificationRule_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT
);

CREATE TABLE "SRStateMachineLink" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRStateMachineLink" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "CategoryId" INTEGER NULL,
    "MachineId" INTEGER NULL,
    CONSTRAINT "FK_SRStateMachineLink_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRStateMachineLink_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRStateMachineLink_EntityStateMachine_MachineId" FOREIGN KEY ("MachineId") REFERENCES "EntityStateMachine" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskSetTemplate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskSetTemplate" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Name" TEXT NULL,
    "StateMachineId" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "ContractId" INTEGER NULL,
    "SourceId" INTEGER NULL,
    "Disabled" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "TemplateId" INTEGER NULL,
    CONSTRAINT "FK_TaskSetTemplate_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskSetTemplate_EntityStateMachine_StateMachineId" FOREIGN KEY ("StateMachineId") REFERENCES "EntityStateMachine" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskSetTemplate_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_TaskSetTemplate_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_TaskSetTemplate_TaskSetTemplate_SourceId" FOREIGN KEY ("SourceId") REFERENCES "TaskSetTemplate" ("Id") ON DELETE SET NULL
);

CREATE TABLE "UserPermissionContract" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_UserPermissionContract" PRIMARY KEY AUTOINCREMENT,
    "UserPermissionId" INTEGER NOT NULL,
    "ContractId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_UserPermissionContract_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_UserPermissionContract_UserPermission_UserPermissionId" FOREIGN KEY ("UserPermissionId") REFERENCES "UserPermission" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WTStateMachineLink" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WTStateMachineLink" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "CategoryId" INTEGER NULL,
    "MachineId" INTEGER NULL,
    CONSTRAINT "FK_WTStateMachineLink_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WTStateMachineLink_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WTStateMachineLink_EntityStateMachine_MachineId" FOREIGN KEY ("MachineId") REFERENCES "EntityStateMachine" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetModelAttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetModelAttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "AssetModelId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_AssetModelAttributeChoice_AssetModel_AssetModelId" FOREIGN KEY ("AssetModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetModelAttributeChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_AssetModelAttributeChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetModelAttributeDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetModelAttributeDatetime" PRIMARY KEY AUTOINCREMENT,
    "AssetModelId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_AssetModelAttributeDatetime_AssetModel_AssetModelId" FOREIGN KEY ("AssetModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetModelAttributeDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetModelAttributeDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetModelAttributeDouble" PRIMARY KEY AUTOINCREMENT,
    "AssetModelId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_AssetModelAttributeDouble_AssetModel_AssetModelId" FOREIGN KEY ("AssetModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetModelAttributeDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetModelAttributeLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetModelAttributeLong" PRIMARY KEY AUTOINCREMENT,
    "AssetModelId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_AssetModelAttributeLong_AssetModel_AssetModelId" FOREIGN KEY ("AssetModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetModelAttributeLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetModelAttributeString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetModelAttributeString" PRIMARY KEY AUTOINCREMENT,
    "AssetModelId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_AssetModelAttributeString_AssetModel_AssetModelId" FOREIGN KEY ("AssetModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetModelAttributeString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DevicesAssetModelBoundValuesJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DevicesAssetModelBoundValuesJob" PRIMARY KEY AUTOINCREMENT,
    "AssetModelId" INTEGER NULL,
    "EavAttributes" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Attempt" INTEGER NULL,
    "CancelRequested" INTEGER NULL,
    "CancelRequestedAt" TEXT NULL,
    "CancelRequestedById" INTEGER NULL,
    "Completed" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Created" TEXT NULL,
    "LastUpdated" TEXT NULL,
    "Messages" TEXT NULL,
    "ProcessedCount" INTEGER NULL,
    "Started" TEXT NULL,
    "Status" INTEGER NULL,
    "Submitted" TEXT NULL,
    "Success" INTEGER NULL,
    CONSTRAINT "FK_DevicesAssetModelBoundValuesJob_AssetModel_AssetModelId" FOREIGN KEY ("AssetModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DevicesAssetModelBoundValuesJob_Person_CancelRequestedById" FOREIGN KEY ("CancelRequestedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DevicesAssetModelBoundValuesJob_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssetTypeAttributeStateBehavior" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetTypeAttributeStateBehavior" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AssociationId" INTEGER NULL,
    "Behavior" TEXT NULL,
    "LastModified" TEXT NULL,
    "StateId" INTEGER NULL,
    CONSTRAINT "FK_AssetTypeAttributeStateBehavior_AssetTypeAttribute_AssociationId" FOREIGN KEY ("AssociationId") REFERENCES "AssetTypeAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetTypeAttributeStateBehavior_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE RESTRICT
);

CREATE TABLE "PMPlanLocation" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMPlanLocation" PRIMARY KEY AUTOINCREMENT,
    "LocationId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "PlanId" INTEGER NULL,
    CONSTRAINT "FK_PMPlanLocation_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMPlanLocation_PMPlan_PlanId" FOREIGN KEY ("PlanId") REFERENCES "PMPlan" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ServiceTerms" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ServiceTerms" PRIMARY KEY AUTOINCREMENT,
    "EstimatedCost_Amount" TEXT NULL,
    "EstimatedCost_Currency" TEXT NULL,
    "InitialTripCost_Amount" TEXT NULL,
    "InitialTripCost_Currency" TEXT NULL,
    "PaymentTermsId" INTEGER NULL,
    "PriceMultiplier" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "ContractId" INTEGER NULL,
    "PriorityId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ServiceTerms_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ServiceTerms_PaymentTerms_PaymentTermsId" FOREIGN KEY ("PaymentTermsId") REFERENCES "PaymentTerms" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_ServiceTerms_Priority_PriorityId" FOREIGN KEY ("PriorityId") REFERENCES "Priority" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRRule" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRRule" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DeactivationRequested" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "LastExecuted" TEXT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "PriorityId" INTEGER NULL,
    "SrCategoryId" INTEGER NULL,
    "Status" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "AssociationType" TEXT NULL,
    "GroupingLocationTypeId" INTEGER NULL,
    "GroupingStrategy" TEXT NULL,
    "TaskGeneration" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRRule_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRRule_EntityCategory_SrCategoryId" FOREIGN KEY ("SrCategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRRule_LocationType_GroupingLocationTypeId" FOREIGN KEY ("GroupingLocationTypeId") REFERENCES "LocationType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRRule_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRRule_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRRule_Priority_PriorityId" FOREIGN KEY ("PriorityId") REFERENCES "Priority" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ServiceBudgetCategory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ServiceBudgetCategory" PRIMARY KEY AUTOINCREMENT,
    "CategoryId" INTEGER NULL,
    "ServiceBudgetId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ServiceBudgetCategory_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ServiceBudgetCategory_ServiceBudget_ServiceBudgetId" FOREIGN KEY ("ServiceBudgetId") REFERENCES "ServiceBudget" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ServiceBudgetLocation" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ServiceBudgetLocation" PRIMARY KEY AUTOINCREMENT,
    "LocationId" INTEGER NULL,
    "ServiceBudgetId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ServiceBudgetLocation_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ServiceBudgetLocation_ServiceBudget_ServiceBudgetId" FOREIGN KEY ("ServiceBudgetId") REFERENCES "ServiceBudget" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRCategoryStateFieldBehavior" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRCategoryStateFieldBehavior" PRIMARY KEY AUTOINCREMENT,
    "Behavior" TEXT NOT NULL,
    "Field" TEXT NOT NULL,
    "StateId" INTEGER NOT NULL,
    "StateMachineLinkId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRCategoryStateFieldBehavior_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRCategoryStateFieldBehavior_SRStateMachineLink_StateMachineLinkId" FOREIGN KEY ("StateMachineLinkId") REFERENCES "SRStateMachineLink" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskSet" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskSet" PRIMARY KEY AUTOINCREMENT,
    "TaskSetTemplateId" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskSet_TaskSetTemplate_TaskSetTemplateId" FOREIGN KEY ("TaskSetTemplateId") REFERENCES "TaskSetTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskSetEntityStateLink" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskSetEntityStateLink" PRIMARY KEY AUTOINCREMENT,
    "AutoTransition" INTEGER NOT NULL,
    "ScopeStateId" INTEGER NULL,
    "TaskSetTemplateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskSetEntityStateLink_EntityState_ScopeStateId" FOREIGN KEY ("ScopeStateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskSetEntityStateLink_TaskSetTemplate_TaskSetTemplateId" FOREIGN KEY ("TaskSetTemplateId") REFERENCES "TaskSetTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskSetTemplateAttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskSetTemplateAttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "AttributeChoiceId" INTEGER NOT NULL,
    "TaskSetTemplateId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskSetTemplateAttributeChoice_AttributeChoice_AttributeChoiceId" FOREIGN KEY ("AttributeChoiceId") REFERENCES "AttributeChoice" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskSetTemplateAttributeChoice_TaskSetTemplate_TaskSetTemplateId" FOREIGN KEY ("TaskSetTemplateId") REFERENCES "TaskSetTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskSetTemplateNoValueAttribute" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskSetTemplateNoValueAttribute" PRIMARY KEY AUTOINCREMENT,
    "AttributeId" INTEGER NULL,
    "TaskSetTemplateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskSetTemplateNoValueAttribute_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskSetTemplateNoValueAttribute_TaskSetTemplate_TaskSetTemplateId" FOREIGN KEY ("TaskSetTemplateId") REFERENCES "TaskSetTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "LaborRate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_LaborRate" PRIMARY KEY AUTOINCREMENT,
    "HourlyRate_Amount" TEXT NULL,
    "HourlyRate_Currency" TEXT NULL,
    "LaborCategoryId" INTEGER NULL,
    "RateTerm" TEXT NULL,
    "ServiceTermsId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_LaborRate_LaborCategory_LaborCategoryId" FOREIGN KEY ("LaborCategoryId") REFERENCES "LaborCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_LaborRate_ServiceTerms_ServiceTermsId" FOREIGN KEY ("ServiceTermsId") REFERENCES "ServiceTerms" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRTaskRuleLocation" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRTaskRuleLocation" PRIMARY KEY AUTOINCREMENT,
    "LocationId" INTEGER NULL,
    "SrTaskRuleId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRTaskRuleLocation_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRTaskRuleLocation_SRRule_SrTaskRuleId" FOREIGN KEY ("SrTaskRuleId") REFERENCES "SRRule" ("Id") ON DELETE CASCADE
);

CREATE TABLE "Activity" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Activity" PRIMARY KEY AUTOINCREMENT,
    "AssigneeId" INTEGER NULL,
    "BillableLaborId" INTEGER NULL,
    "CategoryId" INTEGER NULL,
    "ContractId" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Duration" INTEGER NULL,
    "EndDate" TEXT NULL,
    "IntegrationError" TEXT NULL,
    "IntegrationResult" TEXT NULL,
    "Mileage" INTEGER NULL,
    "SrId" INTEGER NULL,
    "StartDate" TEXT NULL,
    "TaskId" INTEGER NULL,
    "UpdateId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "WtId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Activity_ActivityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "ActivityCategory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Activity_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Activity_Person_AssigneeId" FOREIGN KEY ("AssigneeId") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Activity_BillableLabor_BillableLaborId" FOREIGN KEY ("BillableLaborId") REFERENCES "BillableLabor" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Activity_EntityUpdate_UpdateId" FOREIGN KEY ("UpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Activity_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Activity_Task_TaskId" FOREIGN KEY ("TaskId") REFERENCES "Task" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Activity_WT_WtId" FOREIGN KEY ("WtId") REFERENCES "WT" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssemblyTemplate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplate" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DeviceTypeId" INTEGER NULL,
    "Revision" INTEGER NOT NULL,
    "SingleLocation" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssemblyTemplate_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplate_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceType" PRIMARY KEY AUTOINCREMENT,
    "AllowedConnectionsByPort" INTEGER NOT NULL,
    "CurrentTemplateId" INTEGER NULL,
    "DeviceClass" TEXT NULL,
    "IncludeWorkProgressReport" INTEGER NOT NULL,
    "MachineId" INTEGER NULL,
    "PortsRequired" INTEGER NOT NULL,
    "SupportsAssets" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_DeviceType_AssemblyTemplate_CurrentTemplateId" FOREIGN KEY ("CurrentTemplateId") REFERENCES "AssemblyTemplate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceType_EntityStateMachine_MachineId" FOREIGN KEY ("MachineId") REFERENCES "EntityStateMachine" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceType_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceType_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssemblyTemplateElement" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplateElement" PRIMARY KEY AUTOINCREMENT,
    "ChangeDirection" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "DisplayName" TEXT NULL,
    "ElementPeerId" INTEGER NULL,
    "ElementPortTypeId" INTEGER NULL,
    "FollowLinkPeerId" INTEGER NULL,
    "InitDeviceAttributes" INTEGER NOT NULL,
    "LinkRule" TEXT NULL,
    "LinkTypeId" INTEGER NULL,
    "MultiInstance" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "NameOnly" INTEGER NOT NULL,
    "Order" INTEGER NULL,
    "ParentId" INTEGER NULL,
    "Quantity" INTEGER NOT NULL,
    "RequireMatchedAttributes" INTEGER NOT NULL,
    "Required" INTEGER NOT NULL,
    "TargetElementPeerId" INTEGER NULL,
    "TargetPortTypeId" INTEGER NULL,
    "TemplateId" INTEGER NULL,
    "TypeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssemblyTemplateElement_AssemblyTemplateElement_ElementPeerId" FOREIGN KEY ("ElementPeerId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplateElement_AssemblyTemplateElement_FollowLinkPeerId" FOREIGN KEY ("FollowLinkPeerId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplateElement_AssemblyTemplateElement_ParentId" FOREIGN KEY ("ParentId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplateElement_AssemblyTemplateElement_TargetElementPeerId" FOREIGN KEY ("TargetElementPeerId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplateElement_AssemblyTemplate_TemplateId" FOREIGN KEY ("TemplateId") REFERENCES "AssemblyTemplate" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssemblyTemplateElement_DeviceLinkType_LinkTypeId" FOREIGN KEY ("LinkTypeId") REFERENCES "DeviceLinkType" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplateElement_DeviceType_ElementPortTypeId" FOREIGN KEY ("ElementPortTypeId") REFERENCES "DeviceType" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplateElement_DeviceType_TargetPortTypeId" FOREIGN KEY ("TargetPortTypeId") REFERENCES "DeviceType" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplateElement_DeviceType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DefaultLeadTimeProfileRuleDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DefaultLeadTimeProfileRuleDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NOT NULL,
    "LeadTimeProfileRuleId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DefaultLeadTimeProfileRuleDeviceType_DefaultLeadTimeProfileRule_LeadTimeProfileRuleId" FOREIGN KEY ("LeadTimeProfileRuleId") REFERENCES "DefaultLeadTimeProfileRule" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DefaultLeadTimeProfileRuleDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DesignConnectorElementRule" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DesignConnectorElementRule" PRIMARY KEY AUTOINCREMENT,
    "Attribute_Name" TEXT NULL,
    "Attribute_Operand" TEXT NULL,
    "Attribute_Value" TEXT NULL,
    "Comment" TEXT NULL,
    "DesignElementName" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "ProfileId" INTEGER NULL,
    "Source" TEXT NULL,
    "TypeId" INTEGER NULL,
    "Uuid" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DesignConnectorElementRule_DesignConnectorProfile_ProfileId" FOREIGN KEY ("ProfileId") REFERENCES "DesignConnectorProfile" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DesignConnectorElementRule_DeviceType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceLinkTypeDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceLinkTypeDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NULL,
    "LinkTypeId" INTEGER NULL,
    "Name" TEXT NULL,
    "PointTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceLinkTypeDeviceType_DeviceLinkType_LinkTypeId" FOREIGN KEY ("LinkTypeId") REFERENCES "DeviceLinkType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLinkTypeDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLinkTypeDeviceType_DeviceType_PointTypeId" FOREIGN KEY ("PointTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceTaskSetTemplateDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceTaskSetTemplateDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTaskSetTemplateId" INTEGER NULL,
    "DeviceTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceTaskSetTemplateDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceTaskSetTemplateDeviceType_TaskSetTemplate_DeviceTaskSetTemplateId" FOREIGN KEY ("DeviceTaskSetTemplateId") REFERENCES "TaskSetTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceTypeAllowedConnection" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceTypeAllowedConnection" PRIMARY KEY AUTOINCREMENT,
    "AllowedFrom" INTEGER NOT NULL,
    "AllowedTo" INTEGER NOT NULL,
    "LinkTypeId" INTEGER NULL,
    "MainTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceTypeAllowedConnection_DeviceType_LinkTypeId" FOREIGN KEY ("LinkTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceTypeAllowedConnection_DeviceType_MainTypeId" FOREIGN KEY ("MainTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceTypeAttribute" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceTypeAttribute" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Behavior" TEXT NULL,
    "ChoiceDefaultValueId" INTEGER NULL,
    "DefaultFileId" INTEGER NULL,
    "DefaultValue" TEXT NULL,
    "Formula" TEXT NULL,
    "InstanceCountMax" INTEGER NULL,
    "LastModified" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_DeviceTypeAttribute_AttributeChoice_ChoiceDefaultValueId" FOREIGN KEY ("ChoiceDefaultValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceTypeAttribute_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceTypeAttribute_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceTypeAttribute_FileMetaData_DefaultFileId" FOREIGN KEY ("DefaultFileId") REFERENCES "FileMetaData" ("Id") ON DELETE SET NULL
);

CREATE TABLE "PMPlanDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMPlanDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "PlanId" INTEGER NULL,
    CONSTRAINT "FK_PMPlanDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMPlanDeviceType_PMPlan_PlanId" FOREIGN KEY ("PlanId") REFERENCES "PMPlan" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ProductionCellDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ProductionCellDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NULL,
    "ProductionCellId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ProductionCellDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ProductionCellDeviceType_ProductionCell_ProductionCellId" FOREIGN KEY ("ProductionCellId") REFERENCES "ProductionCell" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRCategoryDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRCategoryDeviceType" PRIMARY KEY AUTOINCREMENT,
    "CategoryId" INTEGER NULL,
    "DeviceTypeId" INTEGER NULL,
    "Enforcement" TEXT NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRCategoryDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRCategoryDeviceType_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRTaskRuleDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRTaskRuleDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NULL,
    "SrTaskRuleId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRTaskRuleDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRTaskRuleDeviceType_SRRule_SrTaskRuleId" FOREIGN KEY ("SrTaskRuleId") REFERENCES "SRRule" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SymptomOccurrences" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SymptomOccurrences" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "DeviceTypeId" INTEGER NULL,
    "Disabled" INTEGER NOT NULL,
    "Occurrences" INTEGER NOT NULL,
    "SymptomId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SymptomOccurrences_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SymptomOccurrences_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SymptomOccurrences_Symptom_SymptomId" FOREIGN KEY ("SymptomId") REFERENCES "Symptom" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssemblyTemplateElementAttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplateElementAttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "ElementId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeChoice_AssemblyTemplateElement_ElementId" FOREIGN KEY ("ElementId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssemblyTemplateElementAttributeChoiceCondition" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplateElementAttributeChoiceCondition" PRIMARY KEY AUTOINCREMENT,
    "ChoiceId" INTEGER NULL,
    "TemplateElementId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeChoiceCondition_AssemblyTemplateElement_TemplateElementId" FOREIGN KEY ("TemplateElementId") REFERENCES "AssemblyTemplateElement" ("Id"),
    CONSTRAINT "FK_AssemblyTemplateElementAttributeChoiceCondition_AttributeChoice_ChoiceId" FOREIGN KEY ("ChoiceId") REFERENCES "AttributeChoice" ("Id")
);

CREATE TABLE "AssemblyTemplateElementAttributeDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplateElementAttributeDatetime" PRIMARY KEY AUTOINCREMENT,
    "ElementId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeDatetime_AssemblyTemplateElement_ElementId" FOREIGN KEY ("ElementId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssemblyTemplateElementAttributeDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplateElementAttributeDouble" PRIMARY KEY AUTOINCREMENT,
    "ElementId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeDouble_AssemblyTemplateElement_ElementId" FOREIGN KEY ("ElementId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssemblyTemplateElementAttributeLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplateElementAttributeLong" PRIMARY KEY AUTOINCREMENT,
    "ElementId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeLong_AssemblyTemplateElement_ElementId" FOREIGN KEY ("ElementId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssemblyTemplateElementAttributeString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplateElementAttributeString" PRIMARY KEY AUTOINCREMENT,
    "ElementId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeString_AssemblyTemplateElement_ElementId" FOREIGN KEY ("ElementId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssemblyTemplateElementAttributeString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssemblyTemplateElementLinkEavValueMatch" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplateElementLinkEavValueMatch" PRIMARY KEY AUTOINCREMENT,
    "AttributeId" INTEGER NULL,
    "TemplateElementId" INTEGER NULL,
    "TypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssemblyTemplateElementLinkEavValueMatch_AssemblyTemplateElement_TemplateElementId" FOREIGN KEY ("TemplateElementId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplateElementLinkEavValueMatch_DeviceType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "DeviceType" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssemblyTemplateElementLinkEavValueMatch_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssemblyTemplateElementLinkTargetType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssemblyTemplateElementLinkTargetType" PRIMARY KEY AUTOINCREMENT,
    "TargetTypeId" INTEGER NOT NULL,
    "TemplateElementId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssemblyTemplateElementLinkTargetType_AssemblyTemplateElement_TemplateElementId" FOREIGN KEY ("TemplateElementId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssemblyTemplateElementLinkTargetType_DeviceType_TargetTypeId" FOREIGN KEY ("TargetTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceTypeAttributeStateBehavior" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceTypeAttributeStateBehavior" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AssociationId" INTEGER NULL,
    "Behavior" TEXT NULL,
    "LastModified" TEXT NULL,
    "StateId" INTEGER NULL,
    CONSTRAINT "FK_DeviceTypeAttributeStateBehavior_DeviceTypeAttribute_AssociationId" FOREIGN KEY ("AssociationId") REFERENCES "DeviceTypeAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceTypeAttributeStateBehavior_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE RESTRICT
);

CREATE TABLE "SRTaskRuleDeviceTypeTaskSetTemplate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRTaskRuleDeviceTypeTaskSetTemplate" PRIMARY KEY AUTOINCREMENT,
    "SrTaskRuleDeviceTypeId" INTEGER NULL,
    "TaskSetTemplateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRTaskRuleDeviceTypeTaskSetTemplate_SRTaskRuleDeviceType_SrTaskRuleDeviceTypeId" FOREIGN KEY ("SrTaskRuleDeviceTypeId") REFERENCES "SRTaskRuleDeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRTaskRuleDeviceTypeTaskSetTemplate_TaskSetTemplate_TaskSetTemplateId" FOREIGN KEY ("TaskSetTemplateId") REFERENCES "TaskSetTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "Asset" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Asset" PRIMARY KEY AUTOINCREMENT,
    "MarkedForPurge" INTEGER NOT NULL,
    "ServiceAgePercent" REAL NULL,
    "ServiceEnd" TEXT NULL,
    "ServiceStart" TEXT NULL,
    "ServiceUpdated" TEXT NULL,
    "UsefulAgePercent" REAL NULL,
    "UsefulEnd" TEXT NULL,
    "UsefulStart" TEXT NULL,
    "UsefulUpdated" TEXT NULL,
    "NotPermittedAttributesWithValues" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "ChildrenCount" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "FullPathName" TEXT NULL,
    "MaterializedPath_Path" TEXT NULL,
    "Name" TEXT NULL,
    "SortFullPathName" TEXT NULL,
    "SortName" TEXT NULL,
    "Uuid" TEXT NULL,
    "AssignedToId" INTEGER NULL,
    "ConditionCodeId" INTEGER NULL,
    "ConfirmById" INTEGER NULL,
    "Confirmed" TEXT NULL,
    "CostCode" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Expires" TEXT NULL,
    "Job" TEXT NULL,
    "LastModified" TEXT NULL,
    "LastStateUpdateId" INTEGER NULL,
    "LastUpdateId" INTEGER NULL,
    "Lease_LeaseCost_Amount" TEXT NULL,
    "Lease_LeaseCost_Currency" TEXT NULL,
    "Lease_LeaseCycle" TEXT NULL,
    "Lease_LeaseEnd" TEXT NULL,
    "Lease_LeaseNotes" TEXT NULL,
    "Lease_LeaseStart" TEXT NULL,
    "Lease_LeaseVendorId" INTEGER NULL,
    "Lease_Defined" INTEGER NULL,
    "Leased" INTEGER NOT NULL,
    "LocationId" INTEGER NULL,
    "Manufactured" TEXT NULL,
    "ModelId" INTEGER NULL,
    "OwnerId" INTEGER NULL,
    "ParentId" INTEGER NULL,
    "PerSKURemain" REAL NULL,
    "Purchase_Defined" INTEGER NULL,
    "Purchase_PurchaseDate" TEXT NULL,
    "Purchase_PurchaseNotes" TEXT NULL,
    "Purchase_PurchaseOrder" TEXT NULL,
    "Purchase_PurchasePrice_Amount" TEXT NULL,
    "Purchase_PurchasePrice_Currency" TEXT NULL,
    "Purchase_PurchaseVendorId" INTEGER NULL,
    "Purchased" INTEGER NOT NULL,
    "SerialNum" TEXT NULL,
    "ServiceHours" INTEGER NULL,
    "SkuCount" INTEGER NULL,
    "SkuFraction" REAL NULL,
    "StateId" INTEGER NULL,
    "Tag" TEXT NULL,
    "UnderWarranty" INTEGER NOT NULL,
    "UpdateNotes" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "UsefulHours" INTEGER NULL,
    "Warranty_Defined" INTEGER NULL,
    "Warranty_WarrantyCost_Amount" TEXT NULL,
    "Warranty_WarrantyCost_Currency" TEXT NULL,
    "Warranty_WarrantyEnd" TEXT NULL,
    "Warranty_WarrantyNotes" TEXT NULL,
    "Warranty_WarrantyRMA" TEXT NULL,
    "Warranty_WarrantyStart" TEXT NULL,
    "Warranty_WarrantyVendorId" INTEGER NULL,
    CONSTRAINT "FK_Asset_AssetConditionCode_ConditionCodeId" FOREIGN KEY ("ConditionCodeId") REFERENCES "AssetConditionCode" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_AssetModel_ModelId" FOREIGN KEY ("ModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Asset_Asset_ParentId" FOREIGN KEY ("ParentId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_Organization_Lease_LeaseVendorId" FOREIGN KEY ("Lease_LeaseVendorId") REFERENCES "Organization" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_Organization_OwnerId" FOREIGN KEY ("OwnerId") REFERENCES "Organization" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_Organization_Purchase_PurchaseVendorId" FOREIGN KEY ("Purchase_PurchaseVendorId") REFERENCES "Organization" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_Organization_Warranty_WarrantyVendorId" FOREIGN KEY ("Warranty_WarrantyVendorId") REFERENCES "Organization" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_Person_AssignedToId" FOREIGN KEY ("AssignedToId") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_Person_ConfirmById" FOREIGN KEY ("ConfirmById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_EntityUpdate_LastUpdateId" FOREIGN KEY ("LastUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Asset_StateUpdateRecord_LastStateUpdateId" FOREIGN KEY ("LastStateUpdateId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssetAttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetAttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_AssetAttributeChoice_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetAttributeChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_AssetAttributeChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetAttributeDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetAttributeDatetime" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_AssetAttributeDatetime_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetAttributeDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetAttributeDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetAttributeDouble" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_AssetAttributeDouble_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetAttributeDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetAttributeLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetAttributeLong" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_AssetAttributeLong_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetAttributeLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetAttributeString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetAttributeString" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_AssetAttributeString_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetAttributeString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetContract" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetContract" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NOT NULL,
    "ContractId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssetContract_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetContract_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetContractHistory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetContractHistory" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NULL,
    "ContractId" INTEGER NULL,
    "End" TEXT NULL,
    "EndUpdateId" INTEGER NULL,
    "Ended" INTEGER NOT NULL,
    "Start" TEXT NULL,
    "StartUpdateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssetContractHistory_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetContractHistory_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetContractHistory_EntityUpdate_EndUpdateId" FOREIGN KEY ("EndUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetContractHistory_EntityUpdate_StartUpdateId" FOREIGN KEY ("StartUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetHistory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetHistory" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NULL,
    "CustomFieldsMissing" INTEGER NOT NULL,
    "Journal_Action" TEXT NULL,
    "Journal_End" TEXT NULL,
    "Journal_Start" TEXT NULL,
    "Journal_UserId" INTEGER NULL,
    "PreviousId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "ChildrenCount" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "FullPathName" TEXT NULL,
    "MaterializedPath_Path" TEXT NULL,
    "Name" TEXT NULL,
    "SortFullPathName" TEXT NULL,
    "SortName" TEXT NULL,
    "Uuid" TEXT NULL,
    "AssignedToId" INTEGER NULL,
    "ConditionCodeId" INTEGER NULL,
    "ConfirmById" INTEGER NULL,
    "Confirmed" TEXT NULL,
    "CostCode" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Expires" TEXT NULL,
    "Job" TEXT NULL,
    "LastModified" TEXT NULL,
    "LastStateUpdateId" INTEGER NULL,
    "LastUpdateId" INTEGER NULL,
    "Lease_LeaseCost_Amount" TEXT NULL,
    "Lease_LeaseCost_Currency" TEXT NULL,
    "Lease_LeaseCycle" TEXT NULL,
    "Lease_LeaseEnd" TEXT NULL,
    "Lease_LeaseNotes" TEXT NULL,
    "Lease_LeaseStart" TEXT NULL,
    "Lease_LeaseVendorId" INTEGER NULL,
    "Lease_Defined" INTEGER NULL,
    "Leased" INTEGER NOT NULL,
    "LocationId" INTEGER NULL,
    "Manufactured" TEXT NULL,
    "ModelId" INTEGER NULL,
    "OwnerId" INTEGER NULL,
    "ParentId" INTEGER NULL,
    "PerSKURemain" REAL NULL,
    "Purchase_Defined" INTEGER NULL,
    "Purchase_PurchaseDate" TEXT NULL,
    "Purchase_PurchaseNotes" TEXT NULL,
    "Purchase_PurchaseOrder" TEXT NULL,
    "Purchase_PurchasePrice_Amount" TEXT NULL,
    "Purchase_PurchasePrice_Currency" TEXT NULL,
    "Purchase_PurchaseVendorId" INTEGER NULL,
    "Purchased" INTEGER NOT NULL,
    "SerialNum" TEXT NULL,
    "ServiceHours" INTEGER NULL,
    "SkuCount" INTEGER NULL,
    "SkuFraction" REAL NULL,
    "StateId" INTEGER NULL,
    "Tag" TEXT NULL,
    "UnderWarranty" INTEGER NOT NULL,
    "UpdateNotes" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "UsefulHours" INTEGER NULL,
    "Warranty_Defined" INTEGER NULL,
    "Warranty_WarrantyCost_Amount" TEXT NULL,
    "Warranty_WarrantyCost_Currency" TEXT NULL,
    "Warranty_WarrantyEnd" TEXT NULL,
    "Warranty_WarrantyNotes" TEXT NULL,
    "Warranty_WarrantyRMA" TEXT NULL,
    "Warranty_WarrantyStart" TEXT NULL,
    "Warranty_WarrantyVendorId" INTEGER NULL,
    CONSTRAINT "FK_AssetHistory_AssetConditionCode_ConditionCodeId" FOREIGN KEY ("ConditionCodeId") REFERENCES "AssetConditionCode" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_AssetHistory_PreviousId" FOREIGN KEY ("PreviousId") REFERENCES "AssetHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_AssetModel_ModelId" FOREIGN KEY ("ModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_Asset_ParentId" FOREIGN KEY ("ParentId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetHistory_Organization_Lease_LeaseVendorId" FOREIGN KEY ("Lease_LeaseVendorId") REFERENCES "Organization" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_Organization_OwnerId" FOREIGN KEY ("OwnerId") REFERENCES "Organization" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_Organization_Purchase_PurchaseVendorId" FOREIGN KEY ("Purchase_PurchaseVendorId") REFERENCES "Organization" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_Organization_Warranty_WarrantyVendorId" FOREIGN KEY ("Warranty_WarrantyVendorId") REFERENCES "Organization" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistory_Person_AssignedToId" FOREIGN KEY ("AssignedToId") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetHistory_Person_ConfirmById" FOREIGN KEY ("ConfirmById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetHistory_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetHistory_Person_Journal_UserId" FOREIGN KEY ("Journal_UserId") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetHistory_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetHistory_EntityUpdate_LastUpdateId" FOREIGN KEY ("LastUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetHistory_StateUpdateRecord_LastStateUpdateId" FOREIGN KEY ("LastStateUpdateId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssetHistoryChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetHistoryChoice" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_AssetHistoryChoice_AssetHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "AssetHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistoryChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_AssetHistoryChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetHistoryDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetHistoryDatetime" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_AssetHistoryDatetime_AssetHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "AssetHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistoryDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetHistoryDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetHistoryDouble" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_AssetHistoryDouble_AssetHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "AssetHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistoryDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetHistoryLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetHistoryLong" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_AssetHistoryLong_AssetHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "AssetHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistoryLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetHistoryString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetHistoryString" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_AssetHistoryString_AssetHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "AssetHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetHistoryString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "AssetIssue" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetIssue" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NULL,
    "AssetModelId" INTEGER NULL,
    "AssetModelManufacturerId" INTEGER NULL,
    "AssetModelManufacturerPurgedDate" TEXT NULL,
    "AssetModelManufacturerUUID" TEXT NULL,
    "AssetModelPurgedDate" TEXT NULL,
    "AssetModelUUID" TEXT NULL,
    "AssetOwnerId" INTEGER NULL,
    "AssetOwnerPurgedDate" TEXT NULL,
    "AssetOwnerUUID" TEXT NULL,
    "AssetPurgedDate" TEXT NULL,
    "AssetTypeId" INTEGER NULL,
    "AssetTypePurgedDate" TEXT NULL,
    "AssetTypeUUID" TEXT NULL,
    "AssetUUID" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Deployed" TEXT NULL,
    "Description" TEXT NULL,
    "DeviceId" INTEGER NULL,
    "DeviceIssueId" INTEGER NULL,
    "DeviceIssuePurgedDate" TEXT NULL,
    "DeviceIssueUUID" TEXT NULL,
    "DevicePurgedDate" TEXT NULL,
    "DeviceTypeId" INTEGER NULL,
    "DeviceTypePurgedDate" TEXT NULL,
    "DeviceTypeUUID" TEXT NULL,
    "DeviceUUID" TEXT NULL,
    "DowntimeEnd" TEXT NULL,
    "DowntimeMinutes" INTEGER NOT NULL,
    "DowntimeStart" TEXT NULL,
    "IssueTimeOccurred" TEXT NULL,
    "IssueTimeRestored" TEXT NULL,
    "LocationId" INTEGER NULL,
    "LocationPurgedDate" TEXT NULL,
    "LocationUUID" TEXT NULL,
    "LogId" INTEGER NULL,
    "LogPurgedDate" TEXT NULL,
    "LogUUID" TEXT NULL,
    "Name" TEXT NULL,
    "ProblemCauseId" INTEGER NULL,
    "ProblemCausePurgedDate" TEXT NULL,
    "ProblemCauseUUID" TEXT NULL,
    "Removed" TEXT NULL,
    "ResolutionId" INTEGER NULL,
    "ResolutionPurgedDate" TEXT NULL,
    "ResolutionType" TEXT NULL,
    "ResolutionUUID" TEXT NULL,
    "SerialNum" TEXT NULL,
    "ServiceTimeMinutes" INTEGER NOT NULL,
    "SrId" INTEGER NULL,
    "SrClosed" TEXT NULL,
    "SrContractId" INTEGER NULL,
    "SrContractPurgedDate" TEXT NULL,
    "SrContractUUID" TEXT NULL,
    "SrPurgedDate" TEXT NULL,
    "SrReportedOn" TEXT NULL,
    "SrUUID" TEXT NULL,
    "Tag" TEXT NULL,
    "Uuid" TEXT NULL,
    "WtId" INTEGER NULL,
    "WtClosed" TEXT NULL,
    "WtPurgedDate" TEXT NULL,
    "WtUUID" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssetIssue_AssetIssueJobLog_LogId" FOREIGN KEY ("LogId") REFERENCES "AssetIssueJobLog" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_AssetModel_AssetModelId" FOREIGN KEY ("AssetModelId") REFERENCES "AssetModel" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_AssetType_AssetTypeId" FOREIGN KEY ("AssetTypeId") REFERENCES "AssetType" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_Contract_SrContractId" FOREIGN KEY ("SrContractId") REFERENCES "Contract" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_Organization_AssetModelManufacturerId" FOREIGN KEY ("AssetModelManufacturerId") REFERENCES "Organization" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_Organization_AssetOwnerId" FOREIGN KEY ("AssetOwnerId") REFERENCES "Organization" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_ProblemCause_ProblemCauseId" FOREIGN KEY ("ProblemCauseId") REFERENCES "ProblemCause" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_Resolution_ResolutionId" FOREIGN KEY ("ResolutionId") REFERENCES "Resolution" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_DeviceIssue_DeviceIssueId" FOREIGN KEY ("DeviceIssueId") REFERENCES "DeviceIssue" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_AssetIssue_WT_WtId" FOREIGN KEY ("WtId") REFERENCES "WT" ("Id") ON DELETE SET NULL
);

CREATE TABLE "AssetIssueSymptom" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetIssueSymptom" PRIMARY KEY AUTOINCREMENT,
    "AssetIssueId" INTEGER NULL,
    "Severity" TEXT NULL,
    "SymptomId" INTEGER NULL,
    "SymptomName" TEXT NULL,
    "SymptomPurgedDate" TEXT NULL,
    "SymptomUUID" TEXT NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_AssetIssueSymptom_AssetIssue_AssetIssueId" FOREIGN KEY ("AssetIssueId") REFERENCES "AssetIssue" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_AssetIssueSymptom_Symptom_SymptomId" FOREIGN KEY ("SymptomId") REFERENCES "Symptom" ("Id") ON DELETE CASCADE
);

CREATE TABLE "BenchmarkTime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_BenchmarkTime" PRIMARY KEY AUTOINCREMENT,
    "AtRiskNotified" INTEGER NULL,
    "CalendarMilestone" INTEGER NULL,
    "Compliance" TEXT NULL,
    "Milestone" INTEGER NULL,
    "MilestoneDate" TEXT NULL,
    "NetCalendarTime" INTEGER NULL,
    "NetWorkTime" INTEGER NULL,
    "PastDueNotified" INTEGER NULL,
    "SrId" INTEGER NULL,
    "Status" TEXT NULL,
    "TargetDate" TEXT NULL,
    "TimerFirstStart" INTEGER NULL,
    "TimerStart" INTEGER NULL,
    "TotalCalendarTime" INTEGER NULL,
    "TotalWorkTime" INTEGER NULL,
    "Type" TEXT NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_BenchmarkTime_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE SET NULL
);

CREATE TABLE "BillableLabor" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_BillableLabor" PRIMARY KEY AUTOINCREMENT,
    "CategoryId" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Duration" INTEGER NULL,
    "HourlyRate_Amount" TEXT NULL,
    "HourlyRate_Currency" TEXT NULL,
    "Rate" TEXT NULL,
    "UpdateId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_BillableLabor_LaborCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "LaborCategory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_BillableLabor_EntityUpdate_UpdateId" FOREIGN KEY ("UpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL
);

CREATE TABLE "BillOfMaterial" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_BillOfMaterial" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "MailingAddress_Defined" INTEGER NULL,
    "MailingAddress_Address1" TEXT NULL,
    "MailingAddress_Address2" TEXT NULL,
    "MailingAddress_City" TEXT NULL,
    "MailingAddress_Country" TEXT NULL,
    "MailingAddress_Region" TEXT NULL,
    "MailingAddress_Region2" TEXT NULL,
    "MailingAddress_Validated" INTEGER NULL,
    "MailingAddress_ZipCode" TEXT NULL,
    "SrId" INTEGER NULL,
    "Status" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_BillOfMaterial_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id"),
    CONSTRAINT "FK_BillOfMaterial_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id"),
    CONSTRAINT "FK_BillOfMaterial_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE SET NULL
);

CREATE TABLE "BillOfMaterialItem" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_BillOfMaterialItem" PRIMARY KEY AUTOINCREMENT,
    "BillOfMaterialId" INTEGER NOT NULL,
    "CustomCategory" TEXT NULL,
    "CustomManufacturer" TEXT NULL,
    "ManufacturerId" INTEGER NULL,
    "ModelId" INTEGER NULL,
    "Order" INTEGER NULL,
    "PurchasingInfo_Defined" INTEGER NULL,
    "PurchasingInfo_Comment" TEXT NULL,
    "PurchasingInfo_Drawing" TEXT NULL,
    "PurchasingInfo_DropZone" TEXT NULL,
    "PurchasingInfo_LineNumber" INTEGER NULL,
    "PurchasingInfo_OrderNumber" TEXT NULL,
    "PurchasingInfo_OrderStatus" TEXT NULL,
    "PurchasingInfo_OrderUrl" TEXT NULL,
    "PurchasingInfo_RequestNumber" TEXT NULL,
    "PurchasingInfo_RequestStatus" TEXT NULL,
    "PurchasingInfo_RequestUrl" TEXT NULL,
    "PurchasingInfo_SyncError" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Cost_Amount" TEXT NULL,
    "Cost_Currency" TEXT NULL,
    "CustomModel" TEXT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "ResourceAmount" TEXT NULL,
    "Uom" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_BillOfMaterialItem_AssetModel_ModelId" FOREIGN KEY ("ModelId") REFERENCES "AssetModel" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_BillOfMaterialItem_BillOfMaterial_BillOfMaterialId" FOREIGN KEY ("BillOfMaterialId") REFERENCES "BillOfMaterial" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_BillOfMaterialItem_Organization_ManufacturerId" FOREIGN KEY ("ManufacturerId") REFERENCES "Organization" ("Id") ON DELETE SET NULL
);

CREATE TABLE "PurchaseOrder" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PurchaseOrder" PRIMARY KEY AUTOINCREMENT,
    "BomId" INTEGER NULL,
    "Created" TEXT NULL,
    "ExternalId" TEXT NULL,
    "Updated" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_PurchaseOrder_BillOfMaterial_BomId" FOREIGN KEY ("BomId") REFERENCES "BillOfMaterial" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PurchaseOrderLine" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PurchaseOrderLine" PRIMARY KEY AUTOINCREMENT,
    "Description" TEXT NULL,
    "PurchaseOrderId" INTEGER NULL,
    "RequestLineNumber" INTEGER NOT NULL,
    "RequestLineStatus" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_PurchaseOrderLine_PurchaseOrder_PurchaseOrderId" FOREIGN KEY ("PurchaseOrderId") REFERENCES "PurchaseOrder" ("Id") ON DELETE CASCADE
);

CREATE TABLE "Budget" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Budget" PRIMARY KEY AUTOINCREMENT,
    "CalculationType" TEXT NULL,
    "ContractId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DefaultLifeExpectancyDays" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "DeviceId" INTEGER NULL,
    "EndDate" TEXT NULL,
    "LifeExpectancyType" TEXT NULL,
    "Name" TEXT NULL,
    "StartDate" TEXT NULL,
    "Status" TEXT NULL,
    "Type" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Budget_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Budget_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_Budget_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_Budget_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE RESTRICT
);

CREATE TABLE "BudgetItem" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_BudgetItem" PRIMARY KEY AUTOINCREMENT,
    "AssetModelId" INTEGER NULL,
    "AssetTypeId" INTEGER NULL,
    "AverageReplacements" INTEGER NOT NULL,
    "BudgetId" INTEGER NULL,
    "BudgetCategoryId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "DeviceId" INTEGER NULL,
    "IndividualReplacements" INTEGER NOT NULL,
    "Installed" INTEGER NOT NULL,
    "InstalledTotal" INTEGER NOT NULL,
    "Lifetime" INTEGER NOT NULL,
    "Quantity" INTEGER NOT NULL,
    "UnitCost_Amount" TEXT NULL,
    "UnitCost_Currency" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_BudgetItem_AssetModel_AssetModelId" FOREIGN KEY ("AssetModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_BudgetItem_AssetType_AssetTypeId" FOREIGN KEY ("AssetTypeId") REFERENCES "AssetType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_BudgetItem_BudgetCategory_BudgetCategoryId" FOREIGN KEY ("BudgetCategoryId") REFERENCES "BudgetCategory" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_BudgetItem_Budget_BudgetId" FOREIGN KEY ("BudgetId") REFERENCES "Budget" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_BudgetItem_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_BudgetItem_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_BudgetItem_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE
);

CREATE TABLE "ContractWorkForm" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ContractWorkForm" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NOT NULL,
    "WorkFormId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_ContractWorkForm_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ContractWorkForm_WorkForm_WorkFormId" FOREIGN KEY ("WorkFormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeletedTask" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeletedTask" PRIMARY KEY AUTOINCREMENT,
    "FormId" INTEGER NULL,
    "TaskTemplateId" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "SrTaskRuleId" INTEGER NULL,
    "ContractId" INTEGER NULL,
    "DeviceId" INTEGER NULL,
    "PmRuleId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Deleted" TEXT NULL,
    "DeletedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_DeletedTask_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeletedTask_Person_DeletedById" FOREIGN KEY ("DeletedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeletedTask_SRRule_SrTaskRuleId" FOREIGN KEY ("SrTaskRuleId") REFERENCES "SRRule" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeletedTask_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeletedTask_PMRule_PmRuleId" FOREIGN KEY ("PmRuleId") REFERENCES "PMRule" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeletedTask_TaskTemplate_TaskTemplateId" FOREIGN KEY ("TaskTemplateId") REFERENCES "TaskTemplate" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeletedTask_WorkForm_FormId" FOREIGN KEY ("FormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeploymentHistory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeploymentHistory" PRIMARY KEY AUTOINCREMENT,
    "AssetId" INTEGER NULL,
    "DeviceId" INTEGER NULL,
    "InstallData_Category" TEXT NULL,
    "InstallData_Comment" TEXT NULL,
    "InstallData_Date" TEXT NULL,
    "InstallData_SrId" INTEGER NULL,
    "InstallData_WtId" INTEGER NULL,
    "LastActionDate" TEXT NULL,
    "UninstallData_Category" TEXT NULL,
    "UninstallData_Comment" TEXT NULL,
    "UninstallData_Date" TEXT NULL,
    "UninstallData_SrId" INTEGER NULL,
    "UninstallData_WtId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeploymentHistory_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeploymentHistory_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeploymentHistory_SR_InstallData_SrId" FOREIGN KEY ("InstallData_SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeploymentHistory_SR_UninstallData_SrId" FOREIGN KEY ("UninstallData_SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeploymentHistory_WT_InstallData_WtId" FOREIGN KEY ("InstallData_WtId") REFERENCES "WT" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeploymentHistory_WT_UninstallData_WtId" FOREIGN KEY ("UninstallData_WtId") REFERENCES "WT" ("Id") ON DELETE CASCADE
);

CREATE TABLE "Device" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Device" PRIMARY KEY AUTOINCREMENT,
    "CompositionValidationDate" TEXT NULL,
    "MarkedForPurge" INTEGER NOT NULL,
    "PreventCompositionValidation" INTEGER NOT NULL,
    "ProblemSRs" INTEGER NOT NULL,
    "NotPermittedAttributesWithValues" TEXT NULL,
    "AccModelViewerUrl" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "ChildrenCount" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "FullPathName" TEXT NULL,
    "MaterializedPath_Path" TEXT NULL,
    "Name" TEXT NULL,
    "SortFullPathName" TEXT NULL,
    "SortName" TEXT NULL,
    "Uuid" TEXT NULL,
    "AssetId" INTEGER NULL,
    "BuildId" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Criticality" TEXT NULL,
    "CriticalityNum" INTEGER NULL,
    "DisplayName" TEXT NULL,
    "LastModified" TEXT NULL,
    "LastStateUpdateId" INTEGER NULL,
    "LastUpdateId" INTEGER NULL,
    "LeadTimeProfileId" INTEGER NULL,
    "LeadTimeProfileContractId" INTEGER NULL,
    "LocationId" INTEGER NULL,
    "ParentId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "Tag" TEXT NULL,
    "TemplateId" INTEGER NULL,
    "TypeId" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    CONSTRAINT "FK_Device_AssemblyTemplateElement_TemplateId" FOREIGN KEY ("TemplateId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_Contract_LeadTimeProfileContractId" FOREIGN KEY ("LeadTimeProfileContractId") REFERENCES "Contract" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_DefaultLeadTimeProfile_LeadTimeProfileId" FOREIGN KEY ("LeadTimeProfileId") REFERENCES "DefaultLeadTimeProfile" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Device_DeviceType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "DeviceType" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_Device_ParentId" FOREIGN KEY ("ParentId") REFERENCES "Device" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_EntityUpdate_LastUpdateId" FOREIGN KEY ("LastUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Device_StateUpdateRecord_LastStateUpdateId" FOREIGN KEY ("LastStateUpdateId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DeviceAssetComplianceJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAssetComplianceJob" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Attempt" INTEGER NULL,
    "CancelRequested" INTEGER NULL,
    "CancelRequestedAt" TEXT NULL,
    "CancelRequestedById" INTEGER NULL,
    "Completed" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Created" TEXT NULL,
    "LastUpdated" TEXT NULL,
    "Messages" TEXT NULL,
    "ProcessedCount" INTEGER NULL,
    "Started" TEXT NULL,
    "Status" INTEGER NULL,
    "Submitted" TEXT NULL,
    "Success" INTEGER NULL,
    CONSTRAINT "FK_DeviceAssetComplianceJob_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceAssetComplianceJob_Person_CancelRequestedById" FOREIGN KEY ("CancelRequestedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceAssetComplianceJob_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DeviceAttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_DeviceAttributeChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_DeviceAttributeChoice_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceAttributeChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceAttributeDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAttributeDatetime" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_DeviceAttributeDatetime_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceAttributeDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceAttributeDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAttributeDouble" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_DeviceAttributeDouble_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceAttributeDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceAttributeLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAttributeLong" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceAttributeLong_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceAttributeLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceAttributeString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceAttributeString" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_DeviceAttributeString_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceAttributeString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceBorderColor" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceBorderColor" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "Color" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceBorderColor_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceComplianceJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceComplianceJob" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Attempt" INTEGER NULL,
    "CancelRequested" INTEGER NULL,
    "CancelRequestedAt" TEXT NULL,
    "CancelRequestedById" INTEGER NULL,
    "Completed" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Created" TEXT NULL,
    "LastUpdated" TEXT NULL,
    "Messages" TEXT NULL,
    "ProcessedCount" INTEGER NULL,
    "Started" TEXT NULL,
    "Status" INTEGER NULL,
    "Submitted" TEXT NULL,
    "Success" INTEGER NULL,
    CONSTRAINT "FK_DeviceComplianceJob_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceComplianceJob_Person_CancelRequestedById" FOREIGN KEY ("CancelRequestedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceComplianceJob_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DeviceCompositionCompliance" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceCompositionCompliance" PRIMARY KEY AUTOINCREMENT,
    "Compliance_Defined" INTEGER NULL,
    "Compliance_ComplianceMessage" TEXT NULL,
    "Compliance_NonCompliant" INTEGER NULL,
    "DeviceId" INTEGER NULL,
    "Type" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceCompositionCompliance_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceConnection" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceConnection" PRIMARY KEY AUTOINCREMENT,
    "Altitude" REAL NOT NULL,
    "Azimuth" REAL NOT NULL,
    "DeviceId" INTEGER NOT NULL,
    "ConnectionId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceConnection_Device_ConnectionId" FOREIGN KEY ("ConnectionId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceConnection_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceContract" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceContract" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NOT NULL,
    "DeviceId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceContract_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceContract_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceIncompliance" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceIncompliance" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "Message" TEXT NULL,
    "Type" TEXT NOT NULL,
    "Updated" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "Fields" TEXT NULL,
    "Tokens" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceIncompliance_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DeviceInheritedEavJob" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceInheritedEavJob" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Attempt" INTEGER NULL,
    "CancelRequested" INTEGER NULL,
    "CancelRequestedAt" TEXT NULL,
    "CancelRequestedById" INTEGER NULL,
    "Completed" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Created" TEXT NULL,
    "LastUpdated" TEXT NULL,
    "Messages" TEXT NULL,
    "ProcessedCount" INTEGER NULL,
    "Started" TEXT NULL,
    "Status" INTEGER NULL,
    "Submitted" TEXT NULL,
    "Success" INTEGER NULL,
    "Flags" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceInheritedEavJob_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceInheritedEavJob_Person_CancelRequestedById" FOREIGN KEY ("CancelRequestedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceInheritedEavJob_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DrawingSet" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DrawingSet" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "DesignConnectorId" INTEGER NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "LocationId" INTEGER NULL,
    "MarkedForPurge" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "RootDeviceId" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DrawingSet_DesignConnectorProfile_DesignConnectorId" FOREIGN KEY ("DesignConnectorId") REFERENCES "DesignConnectorProfile" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DrawingSet_Device_RootDeviceId" FOREIGN KEY ("RootDeviceId") REFERENCES "Device" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DrawingSet_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DrawingSet_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DrawingSet_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "PMPlanDevice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMPlanDevice" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "PlanId" INTEGER NULL,
    CONSTRAINT "FK_PMPlanDevice_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMPlanDevice_PMPlan_PlanId" FOREIGN KEY ("PlanId") REFERENCES "PMPlan" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRTaskRuleDevice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRTaskRuleDevice" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SrTaskRuleId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRTaskRuleDevice_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRTaskRuleDevice_SRRule_SrTaskRuleId" FOREIGN KEY ("SrTaskRuleId") REFERENCES "SRRule" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRTaskRuleSystem" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRTaskRuleSystem" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NOT NULL,
    "SrTaskRuleId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRTaskRuleSystem_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRTaskRuleSystem_SRRule_SrTaskRuleId" FOREIGN KEY ("SrTaskRuleId") REFERENCES "SRRule" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkProgressReport" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkProgressReport" PRIMARY KEY AUTOINCREMENT,
    "ActualHours" REAL NOT NULL,
    "AllTasks" INTEGER NOT NULL,
    "CompletedPercent" INTEGER NOT NULL,
    "CompletedTasks" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DeviceId" INTEGER NULL,
    "HoursEstimate" REAL NOT NULL,
    "HoursRemaining" REAL NOT NULL,
    "Issues" INTEGER NOT NULL,
    "StateId" INTEGER NULL,
    "StateCompletion" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkProgressReport_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkProgressReport_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkProgressReport_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkProgressReport_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "Drawing" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Drawing" PRIMARY KEY AUTOINCREMENT,
    "AllowSrPlacement" INTEGER NOT NULL,
    "CategoryId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Designator_Discipline" TEXT NULL,
    "Designator_Modifier" TEXT NULL,
    "Designator_Revision" TEXT NULL,
    "Designator_SequenceNumber" INTEGER NULL,
    "Designator_Type" TEXT NULL,
    "DrawingSetId" INTEGER NULL,
    "ExternalId" TEXT NULL,
    "ExternalName" TEXT NULL,
    "FileMetaDataId" INTEGER NULL,
    "FileName" TEXT NULL,
    "FileType" TEXT NULL,
    "LastModified" TEXT NULL,
    "LocationId" INTEGER NULL,
    "ModelName" TEXT NULL,
    "ModelVersion" INTEGER NULL,
    "ModelVersionDate" TEXT NULL,
    "Name" TEXT NULL,
    "ProjectName" TEXT NULL,
    "PublishingType" TEXT NULL,
    "RemoteFileURL" TEXT NULL,
    "TotalDeviceCount" INTEGER NOT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Urn" TEXT NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Drawing_DrawingSet_DrawingSetId" FOREIGN KEY ("DrawingSetId") REFERENCES "DrawingSet" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Drawing_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Drawing_FileMetaData_FileMetaDataId" FOREIGN KEY ("FileMetaDataId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Drawing_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Drawing_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Drawing_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DrawingSetContract" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DrawingSetContract" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NOT NULL,
    "DrawingSetId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DrawingSetContract_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DrawingSetContract_DrawingSet_DrawingSetId" FOREIGN KEY ("DrawingSetId") REFERENCES "DrawingSet" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRTaskRuleDeviceTaskSetTemplate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRTaskRuleDeviceTaskSetTemplate" PRIMARY KEY AUTOINCREMENT,
    "SrTaskRuleDeviceId" INTEGER NULL,
    "TaskSetTemplateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRTaskRuleDeviceTaskSetTemplate_SRTaskRuleDevice_SrTaskRuleDeviceId" FOREIGN KEY ("SrTaskRuleDeviceId") REFERENCES "SRTaskRuleDevice" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRTaskRuleDeviceTaskSetTemplate_TaskSetTemplate_TaskSetTemplateId" FOREIGN KEY ("TaskSetTemplateId") REFERENCES "TaskSetTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DrawingAssembly" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DrawingAssembly" PRIMARY KEY AUTOINCREMENT,
    "DrawingId" INTEGER NULL,
    "DeviceId" INTEGER NULL,
    "Name" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DrawingAssembly_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DrawingAssembly_Drawing_DrawingId" FOREIGN KEY ("DrawingId") REFERENCES "Drawing" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DrawingDeviceName" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DrawingDeviceName" PRIMARY KEY AUTOINCREMENT,
    "DrawingId" INTEGER NULL,
    "ElementName" TEXT NULL,
    "ExternalId" TEXT NULL,
    "Name" TEXT NULL,
    "Type" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DrawingDeviceName_Drawing_DrawingId" FOREIGN KEY ("DrawingId") REFERENCES "Drawing" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DrawingPin" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DrawingPin" PRIMARY KEY AUTOINCREMENT,
    "DrawingId" INTEGER NULL,
    "X" REAL NOT NULL,
    "Y" REAL NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DrawingPin_Drawing_DrawingId" FOREIGN KEY ("DrawingId") REFERENCES "Drawing" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DrawingThumbnail" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DrawingThumbnail" PRIMARY KEY AUTOINCREMENT,
    "ThumbnailForId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "FileMetaDataId" INTEGER NULL,
    "FileName" TEXT NULL,
    "Height" INTEGER NOT NULL,
    "Width" INTEGER NOT NULL,
    CONSTRAINT "FK_DrawingThumbnail_Drawing_ThumbnailForId" FOREIGN KEY ("ThumbnailForId") REFERENCES "Drawing" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DrawingThumbnail_FileMetaData_FileMetaDataId" FOREIGN KEY ("FileMetaDataId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceHistory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceHistory" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "Journal_Action" TEXT NULL,
    "Journal_End" TEXT NULL,
    "Journal_Start" TEXT NULL,
    "Journal_UserId" INTEGER NULL,
    "PreviousId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "ChildrenCount" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "FullPathName" TEXT NULL,
    "MaterializedPath_Path" TEXT NULL,
    "Name" TEXT NULL,
    "SortFullPathName" TEXT NULL,
    "SortName" TEXT NULL,
    "Uuid" TEXT NULL,
    "AssetId" INTEGER NULL,
    "BuildId" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Criticality" TEXT NULL,
    "CriticalityNum" INTEGER NULL,
    "DisplayName" TEXT NULL,
    "LastModified" TEXT NULL,
    "LastStateUpdateId" INTEGER NULL,
    "LastUpdateId" INTEGER NULL,
    "LeadTimeProfileId" INTEGER NULL,
    "LeadTimeProfileContractId" INTEGER NULL,
    "LocationId" INTEGER NULL,
    "ParentId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "Tag" TEXT NULL,
    "TemplateId" INTEGER NULL,
    "TypeId" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    CONSTRAINT "FK_DeviceHistory_AssemblyTemplateElement_TemplateId" FOREIGN KEY ("TemplateId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_Contract_LeadTimeProfileContractId" FOREIGN KEY ("LeadTimeProfileContractId") REFERENCES "Contract" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_DefaultLeadTimeProfile_LeadTimeProfileId" FOREIGN KEY ("LeadTimeProfileId") REFERENCES "DefaultLeadTimeProfile" ("Id"),
    CONSTRAINT "FK_DeviceHistory_DeviceHistory_PreviousId" FOREIGN KEY ("PreviousId") REFERENCES "DeviceHistory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_DeviceType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceHistory_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceHistory_Device_ParentId" FOREIGN KEY ("ParentId") REFERENCES "Device" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceHistory_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_Person_Journal_UserId" FOREIGN KEY ("Journal_UserId") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_EntityUpdate_LastUpdateId" FOREIGN KEY ("LastUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceHistory_StateUpdateRecord_LastStateUpdateId" FOREIGN KEY ("LastStateUpdateId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DeviceHistoryChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceHistoryChoice" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_DeviceHistoryChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_DeviceHistoryChoice_DeviceHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "DeviceHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceHistoryChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceHistoryDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceHistoryDatetime" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_DeviceHistoryDatetime_DeviceHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "DeviceHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceHistoryDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceHistoryDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceHistoryDouble" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_DeviceHistoryDouble_DeviceHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "DeviceHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceHistoryDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceHistoryLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceHistoryLong" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceHistoryLong_DeviceHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "DeviceHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceHistoryLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceHistoryString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceHistoryString" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_DeviceHistoryString_DeviceHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "DeviceHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceHistoryString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceIssue" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceIssue" PRIMARY KEY AUTOINCREMENT,
    "CauseId" INTEGER NULL,
    "Disabled" INTEGER NOT NULL,
    "ResolutionId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AssetId" INTEGER NULL,
    "DeviceId" INTEGER NOT NULL,
    "LocationId" INTEGER NULL,
    "ResolveBeforeId" INTEGER NULL,
    "SrId" INTEGER NOT NULL,
    "TimeOccurred" TEXT NULL,
    "TimeRestored" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_DeviceIssue_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceIssue_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceIssue_EntityState_ResolveBeforeId" FOREIGN KEY ("ResolveBeforeId") REFERENCES "EntityState" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceIssue_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceIssue_ProblemCause_CauseId" FOREIGN KEY ("CauseId") REFERENCES "ProblemCause" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceIssue_Resolution_ResolutionId" FOREIGN KEY ("ResolutionId") REFERENCES "Resolution" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceIssue_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "DeviceLink" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceLink" PRIMARY KEY AUTOINCREMENT,
    "FromPointId" INTEGER NULL,
    "FromPortId" INTEGER NULL,
    "LastUpdateId" INTEGER NULL,
    "MarkedForPurge" INTEGER NOT NULL,
    "Disabled" INTEGER NOT NULL,
    "ProviderId" INTEGER NULL,
    "TemplateId" INTEGER NULL,
    "ToPointId" INTEGER NULL,
    "ToPortId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Uuid" TEXT NULL,
    "FromId" INTEGER NULL,
    "ToId" INTEGER NULL,
    "TypeId" INTEGER NULL,
    CONSTRAINT "FK_DeviceLink_AssemblyTemplateElement_TemplateId" FOREIGN KEY ("TemplateId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_DeviceLink_DeviceLinkType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "DeviceLinkType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLink_Device_FromId" FOREIGN KEY ("FromId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLink_Device_FromPointId" FOREIGN KEY ("FromPointId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLink_Device_FromPortId" FOREIGN KEY ("FromPortId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLink_Device_ProviderId" FOREIGN KEY ("ProviderId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLink_Device_ToId" FOREIGN KEY ("ToId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLink_Device_ToPointId" FOREIGN KEY ("ToPointId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLink_Device_ToPortId" FOREIGN KEY ("ToPortId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceLink_EntityUpdate_LastUpdateId" FOREIGN KEY ("LastUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL
);

CREATE TABLE "DeviceTaskTemplateDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DeviceTaskTemplateDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTaskTemplateId" INTEGER NULL,
    "DeviceTypeId" INTEGER NULL,
    "FormId" INTEGER NULL,
    "Formula" TEXT NULL,
    "FormulaHours" TEXT NULL,
    "UnitOfMeasure" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_DeviceTaskTemplateDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceTaskTemplateDeviceType_TaskTemplate_DeviceTaskTemplateId" FOREIGN KEY ("DeviceTaskTemplateId") REFERENCES "TaskTemplate" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_DeviceTaskTemplateDeviceType_WorkForm_FormId" FOREIGN KEY ("FormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "EavFile" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_EavFile" PRIMARY KEY AUTOINCREMENT,
    "FileName" TEXT NULL,
    "ValueId" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "ElementId" INTEGER NULL,
    "AssetId" INTEGER NULL,
    "AssetHistoryId" INTEGER NULL,
    "AssetModelId" INTEGER NULL,
    "DeviceId" INTEGER NULL,
    "DeviceHistoryId" INTEGER NULL,
    "LocationId" INTEGER NULL,
    "SrId" INTEGER NULL,
    "SrHistoryId" INTEGER NULL,
    "FormDataId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_EavFile_AssemblyTemplateElement_ElementId" FOREIGN KEY ("ElementId") REFERENCES "AssemblyTemplateElement" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_AssetHistory_AssetHistoryId" FOREIGN KEY ("AssetHistoryId") REFERENCES "AssetHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_AssetModel_AssetModelId" FOREIGN KEY ("AssetModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_DeviceHistory_DeviceHistoryId" FOREIGN KEY ("DeviceHistoryId") REFERENCES "DeviceHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_EavAttribute_AttributeId1" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id"),
    CONSTRAINT "FK_EavFile_FileMetaData_ValueId" FOREIGN KEY ("ValueId") REFERENCES "FileMetaData" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_EavFile_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_SRHistory_SrHistoryId" FOREIGN KEY ("SrHistoryId") REFERENCES "SRHistory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFile_WorkFormData_FormDataId" FOREIGN KEY ("FormDataId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "EavFileThumbnail" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_EavFileThumbnail" PRIMARY KEY AUTOINCREMENT,
    "ThumbnailForId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "FileMetaDataId" INTEGER NULL,
    "FileName" TEXT NULL,
    "Height" INTEGER NOT NULL,
    "Width" INTEGER NOT NULL,
    CONSTRAINT "FK_EavFileThumbnail_EavFile_ThumbnailForId" FOREIGN KEY ("ThumbnailForId") REFERENCES "EavFile" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EavFileThumbnail_FileMetaData_FileMetaDataId" FOREIGN KEY ("FileMetaDataId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "EntityUpdate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_EntityUpdate" PRIMARY KEY AUTOINCREMENT,
    "Changes" TEXT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Deleted" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "EffectiveTime" TEXT NULL,
    "GroupId" INTEGER NULL,
    "HighlightedById" INTEGER NULL,
    "LastModified" TEXT NULL,
    "PreviousUpdateId" INTEGER NULL,
    "Rejected" INTEGER NOT NULL,
    "RejectionReason" TEXT NULL,
    "Relationship" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "DeviceLinkId" INTEGER NULL,
    "StateUpdateId" INTEGER NULL,
    "AssetId" INTEGER NULL,
    "AutoProcessorId" INTEGER NULL,
    "DeviceId" INTEGER NULL,
    "DeviceBuildId" INTEGER NULL,
    "FormDataId" INTEGER NULL,
    "InvoiceId" INTEGER NULL,
    "LocationId" INTEGER NULL,
    "PriorityId" INTEGER NULL,
    "SrId" INTEGER NULL,
    "TaskId" INTEGER NULL,
    "TriggerUpdateId" INTEGER NULL,
    "Type" TEXT NULL,
    "WtId" INTEGER NULL,
    "InstallDeploymentHistoryId" INTEGER NULL,
    "UninstallDeploymentHistoryId" INTEGER NULL,
    "AssetUpdate_HistoryId" INTEGER NULL,
    "DeviceIssueId" INTEGER NULL,
    "DeviceUpdate_HistoryId" INTEGER NULL,
    "InstalledAssetId" INTEGER NULL,
    "UninstalledAssetId" INTEGER NULL,
    "Geolocation_Latitude" REAL NULL,
    "Geolocation_Longitude" REAL NULL,
    "SRUpdate_HistoryId" INTEGER NULL,
    "RestartMetrics" INTEGER NULL,
    "Progress" INTEGER NULL,
    "TaskReset" INTEGER NULL,
    "TaskStatus" TEXT NULL,
    "TaskStatusReasonId" INTEGER NULL,
    "DeviceTaskUpdate_HistoryId" INTEGER NULL,
    "ReferencedModelVersion" INTEGER NULL,
    "Geolocation_Latitude1" REAL NULL,
    "Geolocation_Longitude1" REAL NULL,
    "RuleId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_EntityUpdate_AssetHistory_AssetUpdate_HistoryId" FOREIGN KEY ("AssetUpdate_HistoryId") REFERENCES "AssetHistory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityUpdate_Asset_InstalledAssetId" FOREIGN KEY ("InstalledAssetId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_Asset_UninstalledAssetId" FOREIGN KEY ("UninstalledAssetId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_AutoProcessor_AutoProcessorId" FOREIGN KEY ("AutoProcessorId") REFERENCES "AutoProcessor" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_DeploymentHistory_InstallDeploymentHistoryId" FOREIGN KEY ("InstallDeploymentHistoryId") REFERENCES "DeploymentHistory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_DeploymentHistory_UninstallDeploymentHistoryId" FOREIGN KEY ("UninstallDeploymentHistoryId") REFERENCES "DeploymentHistory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_DeviceHistory_DeviceTaskUpdate_HistoryId" FOREIGN KEY ("DeviceTaskUpdate_HistoryId") REFERENCES "DeviceHistory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_DeviceHistory_DeviceUpdate_HistoryId" FOREIGN KEY ("DeviceUpdate_HistoryId") REFERENCES "DeviceHistory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_DeviceIssue_DeviceIssueId" FOREIGN KEY ("DeviceIssueId") REFERENCES "DeviceIssue" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_DeviceLink_DeviceLinkId" FOREIGN KEY ("DeviceLinkId") REFERENCES "DeviceLink" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityUpdate_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityUpdate_EntityUpdateGroup_GroupId" FOREIGN KEY ("GroupId") REFERENCES "EntityUpdateGroup" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_EntityUpdate_PreviousUpdateId" FOREIGN KEY ("PreviousUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_EntityUpdate_TriggerUpdateId" FOREIGN KEY ("TriggerUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityUpdate_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_Person_HighlightedById" FOREIGN KEY ("HighlightedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_Priority_PriorityId" FOREIGN KEY ("PriorityId") REFERENCES "Priority" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_TaskStatusReason_TaskStatusReasonId" FOREIGN KEY ("TaskStatusReasonId") REFERENCES "TaskStatusReason" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_EntityUpdate_Invoice_InvoiceId" FOREIGN KEY ("InvoiceId") REFERENCES "Invoice" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityUpdate_PMRule_RuleId" FOREIGN KEY ("RuleId") REFERENCES "PMRule" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityUpdate_SRHistory_SRUpdate_HistoryId" FOREIGN KEY ("SRUpdate_HistoryId") REFERENCES "SRHistory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_StateUpdateRecord_StateUpdateId" FOREIGN KEY ("StateUpdateId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_EntityUpdate_Task_TaskId" FOREIGN KEY ("TaskId") REFERENCES "Task" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_WT_WtId" FOREIGN KEY ("WtId") REFERENCES "WT" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_EntityUpdate_WorkFormData_FormDataId" FOREIGN KEY ("FormDataId") REFERENCES "WorkFormData" ("Id") ON DELETE SET NULL
);

CREATE TABLE "MaterialUsage" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_MaterialUsage" PRIMARY KEY AUTOINCREMENT,
    "ModelId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Cost_Amount" TEXT NULL,
    "Cost_Currency" TEXT NULL,
    "CustomModel" TEXT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "ResourceAmount" TEXT NULL,
    "Uom" TEXT NULL,
    "Uuid" TEXT NULL,
    "UpdateId" INTEGER NULL,
    CONSTRAINT "FK_MaterialUsage_AssetModel_ModelId" FOREIGN KEY ("ModelId") REFERENCES "AssetModel" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_MaterialUsage_EntityUpdate_UpdateId" FOREIGN KEY ("UpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "MiscellaneousUsage" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_MiscellaneousUsage" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Cost_Amount" TEXT NULL,
    "Cost_Currency" TEXT NULL,
    "CustomModel" TEXT NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "ResourceAmount" TEXT NULL,
    "Uom" TEXT NULL,
    "Uuid" TEXT NULL,
    "UpdateId" INTEGER NULL,
    CONSTRAINT "FK_MiscellaneousUsage_EntityUpdate_UpdateId" FOREIGN KEY ("UpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PMRule" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMRule" PRIMARY KEY AUTOINCREMENT,
    "AssociationType" TEXT NULL,
    "CategoryId" INTEGER NULL,
    "CertificationStartDate" TEXT NULL,
    "ContractId" INTEGER NULL,
    "CreatePMWorkTickets" INTEGER NOT NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DefaultPriority" TEXT NULL,
    "Description" TEXT NULL,
    "InAdvance" INTEGER NOT NULL,
    "JobNumberId" INTEGER NULL,
    "LastModified" TEXT NULL,
    "LastUpdateId" INTEGER NULL,
    "MaxHoursPerOccurrence" INTEGER NOT NULL,
    "MaxHoursPerWT" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "NextScheduledDate" TEXT NULL,
    "RequiresCertification" INTEGER NOT NULL,
    "Schedule_DaysPattern" TEXT NULL,
    "Schedule_EndDate" TEXT NULL,
    "Schedule_MaxOccurrences" INTEGER NULL,
    "Schedule_MinuteOfDay" INTEGER NULL,
    "Schedule_Pattern" BLOB NULL,
    "Schedule_RecurrenceType" TEXT NULL,
    "Schedule_StartDate" TEXT NULL,
    "Status" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_PMRule_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRule_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRule_EntityUpdate_LastUpdateId" FOREIGN KEY ("LastUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRule_JobNumber_JobNumberId" FOREIGN KEY ("JobNumberId") REFERENCES "JobNumber" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRule_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_PMRule_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL
);

CREATE TABLE "SRUpdateAssignee" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRUpdateAssignee" PRIMARY KEY AUTOINCREMENT,
    "UpdateId" INTEGER NULL,
    "UserId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRUpdateAssignee_EntityUpdate_UpdateId" FOREIGN KEY ("UpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRUpdateAssignee_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id") ON DELETE CASCADE
);

CREATE TABLE "UpdateFile" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_UpdateFile" PRIMARY KEY AUTOINCREMENT,
    "FileName" TEXT NULL,
    "MetaDataId" INTEGER NULL,
    "UpdateId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_UpdateFile_EntityUpdate_UpdateId" FOREIGN KEY ("UpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_UpdateFile_FileMetaData_MetaDataId" FOREIGN KEY ("MetaDataId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PMRuleAssignee" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMRuleAssignee" PRIMARY KEY AUTOINCREMENT,
    "RuleId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "UserId" INTEGER NULL,
    CONSTRAINT "FK_PMRuleAssignee_PMRule_RuleId" FOREIGN KEY ("RuleId") REFERENCES "PMRule" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRuleAssignee_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id")
);

CREATE TABLE "PMRuleDeviceLogicalStateType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMRuleDeviceLogicalStateType" PRIMARY KEY AUTOINCREMENT,
    "LogicalStateType" TEXT NULL,
    "RuleId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_PMRuleDeviceLogicalStateType_PMRule_RuleId" FOREIGN KEY ("RuleId") REFERENCES "PMRule" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PMRuleLocation" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMRuleLocation" PRIMARY KEY AUTOINCREMENT,
    "RuleId" INTEGER NOT NULL,
    "LocationId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_PMRuleLocation_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRuleLocation_PMRule_RuleId" FOREIGN KEY ("RuleId") REFERENCES "PMRule" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PMRuleParentDevice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMRuleParentDevice" PRIMARY KEY AUTOINCREMENT,
    "ParentId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "RuleId" INTEGER NULL,
    CONSTRAINT "FK_PMRuleParentDevice_Device_ParentId" FOREIGN KEY ("ParentId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRuleParentDevice_PMRule_RuleId" FOREIGN KEY ("RuleId") REFERENCES "PMRule" ("Id")
);

CREATE TABLE "UpdateFileThumbnail" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_UpdateFileThumbnail" PRIMARY KEY AUTOINCREMENT,
    "ThumbnailForId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "FileMetaDataId" INTEGER NULL,
    "FileName" TEXT NULL,
    "Height" INTEGER NOT NULL,
    "Width" INTEGER NOT NULL,
    CONSTRAINT "FK_UpdateFileThumbnail_FileMetaData_FileMetaDataId" FOREIGN KEY ("FileMetaDataId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_UpdateFileThumbnail_UpdateFile_ThumbnailForId" FOREIGN KEY ("ThumbnailForId") REFERENCES "UpdateFile" ("Id") ON DELETE CASCADE
);

CREATE TABLE "InitialDeviceIssue" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_InitialDeviceIssue" PRIMARY KEY AUTOINCREMENT,
    "CauseId" INTEGER NULL,
    "DeviceIssueId" INTEGER NULL,
    "ResolutionId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AssetId" INTEGER NULL,
    "DeviceId" INTEGER NOT NULL,
    "LocationId" INTEGER NULL,
    "ResolveBeforeId" INTEGER NULL,
    "SrId" INTEGER NOT NULL,
    "TimeOccurred" TEXT NULL,
    "TimeRestored" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_InitialDeviceIssue_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_InitialDeviceIssue_DeviceIssue_DeviceIssueId" FOREIGN KEY ("DeviceIssueId") REFERENCES "DeviceIssue" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_InitialDeviceIssue_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_InitialDeviceIssue_EntityState_ResolveBeforeId" FOREIGN KEY ("ResolveBeforeId") REFERENCES "EntityState" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_InitialDeviceIssue_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_InitialDeviceIssue_ProblemCause_CauseId" FOREIGN KEY ("CauseId") REFERENCES "ProblemCause" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_InitialDeviceIssue_Resolution_ResolutionId" FOREIGN KEY ("ResolutionId") REFERENCES "Resolution" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_InitialDeviceIssue_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "Invoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Invoice" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Discount_Amount" TEXT NULL,
    "Discount_Currency" TEXT NULL,
    "GrandTotal_Amount" TEXT NULL,
    "GrandTotal_Currency" TEXT NULL,
    "IntegrationResult" TEXT NULL,
    "LastModified" TEXT NULL,
    "LastStateUpdateId" INTEGER NULL,
    "LastUpdateId" INTEGER NULL,
    "Number" TEXT NULL,
    "Posted" TEXT NULL,
    "Revision" INTEGER NOT NULL,
    "SrId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "Tax_Amount" TEXT NULL,
    "Tax_Currency" TEXT NULL,
    "TaxRate" TEXT NULL,
    "Total_Amount" TEXT NULL,
    "Total_Currency" TEXT NULL,
    "TotalBillableHours" TEXT NULL,
    "TotalBillableLabor_Amount" TEXT NULL,
    "TotalBillableLabor_Currency" TEXT NULL,
    "TotalMaterialUsage_Amount" TEXT NULL,
    "TotalMaterialUsage_Currency" TEXT NULL,
    "TotalMiscellaneousUsage_Amount" TEXT NULL,
    "TotalMiscellaneousUsage_Currency" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Invoice_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Invoice_EntityUpdate_LastUpdateId" FOREIGN KEY ("LastUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Invoice_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Invoice_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Invoice_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Invoice_StateUpdateRecord_LastStateUpdateId" FOREIGN KEY ("LastStateUpdateId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE SET NULL
);

CREATE TABLE "InvoiceItem" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_InvoiceItem" PRIMARY KEY AUTOINCREMENT,
    "Description" TEXT NULL,
    "InvoiceId" INTEGER NULL,
    "Measure" TEXT NULL,
    "Order" INTEGER NOT NULL,
    "PriceMultiplier" TEXT NOT NULL,
    "Quantity" TEXT NOT NULL,
    "TotalPrice_Amount" TEXT NULL,
    "TotalPrice_Currency" TEXT NULL,
    "Type" TEXT NULL,
    "UnitPrice_Amount" TEXT NULL,
    "UnitPrice_Currency" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_InvoiceItem_Invoice_InvoiceId" FOREIGN KEY ("InvoiceId") REFERENCES "Invoice" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PMPlanWorkForm" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMPlanWorkForm" PRIMARY KEY AUTOINCREMENT,
    "FormId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "PlanId" INTEGER NULL,
    CONSTRAINT "FK_PMPlanWorkForm_PMPlan_PlanId" FOREIGN KEY ("PlanId") REFERENCES "PMPlan" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMPlanWorkForm_WorkForm_FormId" FOREIGN KEY ("FormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PMRuleDevice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMRuleDevice" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "RuleId" INTEGER NULL,
    "WorkFormId" INTEGER NULL,
    CONSTRAINT "FK_PMRuleDevice_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRuleDevice_PMRule_RuleId" FOREIGN KEY ("RuleId") REFERENCES "PMRule" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRuleDevice_WorkForm_WorkFormId" FOREIGN KEY ("WorkFormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PMRuleDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_PMRuleDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "RuleId" INTEGER NULL,
    "WorkFormId" INTEGER NULL,
    CONSTRAINT "FK_PMRuleDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRuleDeviceType_PMRule_RuleId" FOREIGN KEY ("RuleId") REFERENCES "PMRule" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PMRuleDeviceType_WorkForm_WorkFormId" FOREIGN KEY ("WorkFormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SR" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SR" PRIMARY KEY AUTOINCREMENT,
    "ActualStart" TEXT NULL,
    "AllTasks" INTEGER NULL,
    "BudgetId" INTEGER NULL,
    "CategoryId" INTEGER NULL,
    "CauseId" INTEGER NULL,
    "ChargeSummary_Defined" INTEGER NULL,
    "ChargeSummary_GrandTotal_Amount" TEXT NULL,
    "ChargeSummary_GrandTotal_Currency" TEXT NULL,
    "ChargeSummary_TotalBillableLaborCharge_Amount" TEXT NULL,
    "ChargeSummary_TotalBillableLaborCharge_Currency" TEXT NULL,
    "ChargeSummary_TotalMaterialUsage_Amount" TEXT NULL,
    "ChargeSummary_TotalMaterialUsage_Currency" TEXT NULL,
    "ChargeSummary_TotalMiscellaneousExpense_Amount" TEXT NULL,
    "ChargeSummary_TotalMiscellaneousExpense_Currency" TEXT NULL,
    "Closed" TEXT NULL,
    "CompletedTasks" INTEGER NULL,
    "CompletedTasksPercent" INTEGER NULL,
    "CompletedTimePercent" INTEGER NULL,
    "ContractId" INTEGER NULL,
    "Cpi" REAL NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "CreatedFromFieldId" INTEGER NULL,
    "CreatedFromTaskId" INTEGER NULL,
    "Description" TEXT NULL,
    "DeviceId" INTEGER NULL,
    "DrawingPinId" INTEGER NULL,
    "DueDate" TEXT NULL,
    "DueDateAutoAssigned" INTEGER NOT NULL,
    "EarnedMinutes" INTEGER NULL,
    "EstimateFileId" INTEGER NULL,
    "EstimatedCost_Amount" TEXT NULL,
    "EstimatedCost_Currency" TEXT NULL,
    "EstimatedMinutes" INTEGER NULL,
    "ExternalNumber" TEXT NULL,
    "GroupingEntityBuildId" INTEGER NOT NULL,
    "InitialCauseId" INTEGER NULL,
    "InitialEstimatedCost_Amount" TEXT NULL,
    "InitialEstimatedCost_Currency" TEXT NULL,
    "JobNumberId" INTEGER NULL,
    "LastModified" TEXT NULL,
    "LastStateChange" TEXT NULL,
    "LastStateUpdateId" INTEGER NULL,
    "LastTaskCompleted" TEXT NULL,
    "LastUpdateId" INTEGER NULL,
    "LastUpdateComment" TEXT NULL,
    "LocationId" INTEGER NULL,
    "Name" TEXT NULL,
    "Number" TEXT NULL,
    "OccurrenceDate" TEXT NULL,
    "Origin" TEXT NULL,
    "OverBudget" INTEGER NOT NULL,
    "PlannedStart" TEXT NULL,
    "PmRuleId" INTEGER NULL,
    "PriorityId" INTEGER NULL,
    "RemainingMinutes" INTEGER NULL,
    "ReportedOn" TEXT NULL,
    "ResolutionId" INTEGER NULL,
    "SourceRuleId" INTEGER NULL,
    "SourceRuleGroupingEntityId" INTEGER NULL,
    "SourceRuleLocationTypeId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "StateReasonId" INTEGER NULL,
    "TotalActivityMinutes" INTEGER NOT NULL,
    "TotalBillableLaborMinutes" INTEGER NOT NULL,
    "TransferredFromId" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "NotPermittedAttributesWithValues" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SR_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SR_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_DrawingPin_DrawingPinId" FOREIGN KEY ("DrawingPinId") REFERENCES "DrawingPin" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_EavAttribute_CreatedFromFieldId" FOREIGN KEY ("CreatedFromFieldId") REFERENCES "EavAttribute" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SR_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SR_EntityUpdate_LastUpdateId" FOREIGN KEY ("LastUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_FileMetaData_EstimateFileId" FOREIGN KEY ("EstimateFileId") REFERENCES "FileMetaData" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_JobNumber_JobNumberId" FOREIGN KEY ("JobNumberId") REFERENCES "JobNumber" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_LocationType_SourceRuleLocationTypeId" FOREIGN KEY ("SourceRuleLocationTypeId") REFERENCES "LocationType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SR_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_PMRule_PmRuleId" FOREIGN KEY ("PmRuleId") REFERENCES "PMRule" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SR_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_Priority_PriorityId" FOREIGN KEY ("PriorityId") REFERENCES "Priority" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SR_ProblemCause_CauseId" FOREIGN KEY ("CauseId") REFERENCES "ProblemCause" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_ProblemCause_InitialCauseId" FOREIGN KEY ("InitialCauseId") REFERENCES "ProblemCause" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_Resolution_ResolutionId" FOREIGN KEY ("ResolutionId") REFERENCES "Resolution" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_SRRule_SourceRuleId" FOREIGN KEY ("SourceRuleId") REFERENCES "SRRule" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SR_SR_TransferredFromId" FOREIGN KEY ("TransferredFromId") REFERENCES "SR" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_ServiceBudget_BudgetId" FOREIGN KEY ("BudgetId") REFERENCES "ServiceBudget" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_StateReason_StateReasonId" FOREIGN KEY ("StateReasonId") REFERENCES "StateReason" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_StateUpdateRecord_LastStateUpdateId" FOREIGN KEY ("LastStateUpdateId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SR_Task_CreatedFromTaskId" FOREIGN KEY ("CreatedFromTaskId") REFERENCES "Task" ("Id") ON DELETE SET NULL
);

CREATE TABLE "SRAssignee" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRAssignee" PRIMARY KEY AUTOINCREMENT,
    "SrId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "UserId" INTEGER NULL,
    CONSTRAINT "FK_SRAssignee_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id"),
    CONSTRAINT "FK_SRAssignee_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRAttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRAttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "SrId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_SRAttributeChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_SRAttributeChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRAttributeChoice_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRAttributeDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRAttributeDatetime" PRIMARY KEY AUTOINCREMENT,
    "SrId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_SRAttributeDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRAttributeDatetime_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRAttributeDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRAttributeDouble" PRIMARY KEY AUTOINCREMENT,
    "SrId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_SRAttributeDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRAttributeDouble_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRAttributeLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRAttributeLong" PRIMARY KEY AUTOINCREMENT,
    "SrId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_SRAttributeLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRAttributeLong_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRAttributeString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRAttributeString" PRIMARY KEY AUTOINCREMENT,
    "SrId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_SRAttributeString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRAttributeString_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRHistory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRHistory" PRIMARY KEY AUTOINCREMENT,
    "CategoryId" INTEGER NULL,
    "ContractId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "LastModified" TEXT NULL,
    "LocationId" INTEGER NULL,
    "Name" TEXT NULL,
    "Number" TEXT NULL,
    "PriorityId" INTEGER NULL,
    "ReportedOn" TEXT NULL,
    "SrId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "Transaction" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRHistory_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRHistory_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRHistory_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRHistory_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRHistory_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRHistory_Priority_PriorityId" FOREIGN KEY ("PriorityId") REFERENCES "Priority" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRHistory_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRInitialSymptom" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRInitialSymptom" PRIMARY KEY AUTOINCREMENT,
    "InitialDeviceIssueId" INTEGER NULL,
    "SrId" INTEGER NULL,
    "SymptomId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRInitialSymptom_InitialDeviceIssue_InitialDeviceIssueId" FOREIGN KEY ("InitialDeviceIssueId") REFERENCES "InitialDeviceIssue" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRInitialSymptom_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRInitialSymptom_Symptom_SymptomId" FOREIGN KEY ("SymptomId") REFERENCES "Symptom" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRLink" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRLink" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "Uuid" TEXT NULL,
    "FromId" INTEGER NULL,
    "ToId" INTEGER NULL,
    "TypeId" INTEGER NULL,
    CONSTRAINT "FK_SRLink_SRLinkType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "SRLinkType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRLink_SR_FromId" FOREIGN KEY ("FromId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRLink_SR_ToId" FOREIGN KEY ("ToId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscription" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscription" PRIMARY KEY AUTOINCREMENT,
    "CreatedById" INTEGER NULL,
    "CreatedByAdmin" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "SrId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRSubscription_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRSubscription_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionMobile" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionMobile" PRIMARY KEY AUTOINCREMENT,
    "SrId" INTEGER NOT NULL,
    "PersonId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRSubscriptionMobile_Person_PersonId" FOREIGN KEY ("PersonId") REFERENCES "Person" ("Id"),
    CONSTRAINT "FK_SRSubscriptionMobile_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id")
);

CREATE TABLE "SRSymptom" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSymptom" PRIMARY KEY AUTOINCREMENT,
    "DeviceIssueId" INTEGER NULL,
    "SrId" INTEGER NULL,
    "SymptomId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRSymptom_DeviceIssue_DeviceIssueId" FOREIGN KEY ("DeviceIssueId") REFERENCES "DeviceIssue" ("Id"),
    CONSTRAINT "FK_SRSymptom_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id"),
    CONSTRAINT "FK_SRSymptom_Symptom_SymptomId" FOREIGN KEY ("SymptomId") REFERENCES "Symptom" ("Id")
);

CREATE TABLE "SRHistoryChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRHistoryChoice" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_SRHistoryChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_SRHistoryChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRHistoryChoice_SRHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "SRHistory" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRHistoryDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRHistoryDatetime" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_SRHistoryDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRHistoryDatetime_SRHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "SRHistory" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRHistoryDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRHistoryDouble" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_SRHistoryDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRHistoryDouble_SRHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "SRHistory" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRHistoryLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRHistoryLong" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_SRHistoryLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRHistoryLong_SRHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "SRHistory" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRHistoryString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRHistoryString" PRIMARY KEY AUTOINCREMENT,
    "HistoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_SRHistoryString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRHistoryString_SRHistory_HistoryId" FOREIGN KEY ("HistoryId") REFERENCES "SRHistory" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionAtRiskMetric" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionAtRiskMetric" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    "MetricId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionAtRiskMetric_BenchmarkTimeMetric_MetricId" FOREIGN KEY ("MetricId") REFERENCES "BenchmarkTimeMetric" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRSubscriptionAtRiskMetric_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionContract" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionContract" PRIMARY KEY AUTOINCREMENT,
    "ContractId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionContract_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRSubscriptionContract_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionDevice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionDevice" PRIMARY KEY AUTOINCREMENT,
    "DeviceId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionDevice_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRSubscriptionDevice_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRSubscriptionDeviceType_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionEvent" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionEvent" PRIMARY KEY AUTOINCREMENT,
    "EventType" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionEvent_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionInvoiceState" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionInvoiceState" PRIMARY KEY AUTOINCREMENT,
    "StateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionInvoiceState_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRSubscriptionInvoiceState_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionInvoiceStateReason" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionInvoiceStateReason" PRIMARY KEY AUTOINCREMENT,
    "ReasonId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionInvoiceStateReason_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRSubscriptionInvoiceStateReason_StateReason_ReasonId" FOREIGN KEY ("ReasonId") REFERENCES "StateReason" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionLocation" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionLocation" PRIMARY KEY AUTOINCREMENT,
    "LocationId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionLocation_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRSubscriptionLocation_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRSubscriptionPastDueMetric" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionPastDueMetric" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    "MetricId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionPastDueMetric_BenchmarkTimeMetric_MetricId" FOREIGN KEY ("MetricId") REFERENCES "BenchmarkTimeMetric" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRSubscriptionPastDueMetric_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id")
);

CREATE TABLE "SRSubscriptionPerson" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionPerson" PRIMARY KEY AUTOINCREMENT,
    "PersonId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionPerson_Person_PersonId" FOREIGN KEY ("PersonId") REFERENCES "Person" ("Id"),
    CONSTRAINT "FK_SRSubscriptionPerson_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id")
);

CREATE TABLE "SRSubscriptionPriority" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionPriority" PRIMARY KEY AUTOINCREMENT,
    "PriorityEnum" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionPriority_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id")
);

CREATE TABLE "SRSubscriptionSRCategory" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionSRCategory" PRIMARY KEY AUTOINCREMENT,
    "CategoryId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionSRCategory_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id"),
    CONSTRAINT "FK_SRSubscriptionSRCategory_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id")
);

CREATE TABLE "SRSubscriptionSRState" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionSRState" PRIMARY KEY AUTOINCREMENT,
    "StateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionSRState_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id"),
    CONSTRAINT "FK_SRSubscriptionSRState_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id")
);

CREATE TABLE "SRSubscriptionSRStateReason" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionSRStateReason" PRIMARY KEY AUTOINCREMENT,
    "ReasonId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionSRStateReason_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id"),
    CONSTRAINT "FK_SRSubscriptionSRStateReason_StateReason_ReasonId" FOREIGN KEY ("ReasonId") REFERENCES "StateReason" ("Id")
);

CREATE TABLE "SRSubscriptionSymptom" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionSymptom" PRIMARY KEY AUTOINCREMENT,
    "SymptomId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionSymptom_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id"),
    CONSTRAINT "FK_SRSubscriptionSymptom_Symptom_SymptomId" FOREIGN KEY ("SymptomId") REFERENCES "Symptom" ("Id")
);

CREATE TABLE "SRSubscriptionWTState" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionWTState" PRIMARY KEY AUTOINCREMENT,
    "StateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionWTState_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id"),
    CONSTRAINT "FK_SRSubscriptionWTState_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id")
);

CREATE TABLE "SRSubscriptionWTStateReason" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRSubscriptionWTStateReason" PRIMARY KEY AUTOINCREMENT,
    "ReasonId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SubscriptionId" INTEGER NULL,
    CONSTRAINT "FK_SRSubscriptionWTStateReason_SRSubscription_SubscriptionId" FOREIGN KEY ("SubscriptionId") REFERENCES "SRSubscription" ("Id"),
    CONSTRAINT "FK_SRSubscriptionWTStateReason_StateReason_ReasonId" FOREIGN KEY ("ReasonId") REFERENCES "StateReason" ("Id")
);

CREATE TABLE "SRCategoryAttribute" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRCategoryAttribute" PRIMARY KEY AUTOINCREMENT,
    "CategoryId" INTEGER NULL,
    "ContractId" INTEGER NULL,
    "SymptomConditionId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Behavior" TEXT NULL,
    "ChoiceDefaultValueId" INTEGER NULL,
    "DefaultFileId" INTEGER NULL,
    "DefaultValue" TEXT NULL,
    "Formula" TEXT NULL,
    "InstanceCountMax" INTEGER NULL,
    "LastModified" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_SRCategoryAttribute_AttributeChoice_ChoiceDefaultValueId" FOREIGN KEY ("ChoiceDefaultValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRCategoryAttribute_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRCategoryAttribute_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRCategoryAttribute_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRCategoryAttribute_FileMetaData_DefaultFileId" FOREIGN KEY ("DefaultFileId") REFERENCES "FileMetaData" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_SRCategoryAttribute_SRCategoryAttributeSymptomCondition_SymptomConditionId" FOREIGN KEY ("SymptomConditionId") REFERENCES "SRCategoryAttributeSymptomCondition" ("Id") ON DELETE SET NULL
);

CREATE TABLE "SRCategoryAttributeCondition" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRCategoryAttributeCondition" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AssociationId" INTEGER NOT NULL,
    "ChoiceId" INTEGER NOT NULL,
    "WidgetOrder" INTEGER NOT NULL,
    CONSTRAINT "FK_SRCategoryAttributeCondition_AttributeChoice_ChoiceId" FOREIGN KEY ("ChoiceId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_SRCategoryAttributeCondition_SRCategoryAttribute_AssociationId" FOREIGN KEY ("AssociationId") REFERENCES "SRCategoryAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRCategoryAttributeStateBehavior" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRCategoryAttributeStateBehavior" PRIMARY KEY AUTOINCREMENT,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AssociationId" INTEGER NULL,
    "Behavior" TEXT NULL,
    "LastModified" TEXT NULL,
    "StateId" INTEGER NULL,
    CONSTRAINT "FK_SRCategoryAttributeStateBehavior_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_SRCategoryAttributeStateBehavior_SRCategoryAttribute_AssociationId" FOREIGN KEY ("AssociationId") REFERENCES "SRCategoryAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRCategoryAttributeSymptomCondition" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRCategoryAttributeSymptomCondition" PRIMARY KEY AUTOINCREMENT,
    "AssociationId" INTEGER NULL,
    "Criteria" TEXT NULL,
    "IncludeDescendants" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRCategoryAttributeSymptomCondition_SRCategoryAttribute_AssociationId" FOREIGN KEY ("AssociationId") REFERENCES "SRCategoryAttribute" ("Id") ON DELETE CASCADE
);

CREATE TABLE "SRCategoryAttributeSymptomConditionSymptom" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_SRCategoryAttributeSymptomConditionSymptom" PRIMARY KEY AUTOINCREMENT,
    "ConditionId" INTEGER NOT NULL,
    "SymptomId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_SRCategoryAttributeSymptomConditionSymptom_SRCategoryAttributeSymptomCondition_ConditionId" FOREIGN KEY ("ConditionId") REFERENCES "SRCategoryAttributeSymptomCondition" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_SRCategoryAttributeSymptomConditionSymptom_Symptom_SymptomId" FOREIGN KEY ("SymptomId") REFERENCES "Symptom" ("Id") ON DELETE CASCADE
);

CREATE TABLE "StateUpdateRecord" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_StateUpdateRecord" PRIMARY KEY AUTOINCREMENT,
    "EffectiveEnd" TEXT NULL,
    "ElapsedWorkTime" INTEGER NOT NULL,
    "ExpectedRelease" TEXT NULL,
    "ReasonId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "TransitionId" INTEGER NULL,
    "TransitionedFromId" INTEGER NULL,
    "Undone" INTEGER NOT NULL,
    "UndoneRecordId" INTEGER NULL,
    "UpdateId" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "AssetId" INTEGER NULL,
    "DeviceId" INTEGER NULL,
    "InvoiceId" INTEGER NULL,
    "SrId" INTEGER NULL,
    "WtId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_StateUpdateRecord_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_StateUpdateRecord_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_StateUpdateRecord_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_StateUpdateRecord_EntityUpdate_UpdateId" FOREIGN KEY ("UpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_StateUpdateRecord_Invoice_InvoiceId" FOREIGN KEY ("InvoiceId") REFERENCES "Invoice" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_StateUpdateRecord_MachineTransition_TransitionId" FOREIGN KEY ("TransitionId") REFERENCES "MachineTransition" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_StateUpdateRecord_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_StateUpdateRecord_StateReason_ReasonId" FOREIGN KEY ("ReasonId") REFERENCES "StateReason" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_StateUpdateRecord_StateUpdateRecord_TransitionedFromId" FOREIGN KEY ("TransitionedFromId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_StateUpdateRecord_StateUpdateRecord_UndoneRecordId" FOREIGN KEY ("UndoneRecordId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_StateUpdateRecord_WT_WtId" FOREIGN KEY ("WtId") REFERENCES "WT" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WT" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WT" PRIMARY KEY AUTOINCREMENT,
    "CategoryId" INTEGER NULL,
    "ChargeSummary_Defined" INTEGER NULL,
    "ChargeSummary_GrandTotal_Amount" TEXT NULL,
    "ChargeSummary_GrandTotal_Currency" TEXT NULL,
    "ChargeSummary_TotalBillableLaborCharge_Amount" TEXT NULL,
    "ChargeSummary_TotalBillableLaborCharge_Currency" TEXT NULL,
    "ChargeSummary_TotalMaterialUsage_Amount" TEXT NULL,
    "ChargeSummary_TotalMaterialUsage_Currency" TEXT NULL,
    "ChargeSummary_TotalMiscellaneousExpense_Amount" TEXT NULL,
    "ChargeSummary_TotalMiscellaneousExpense_Currency" TEXT NULL,
    "Closed" TEXT NULL,
    "Color" INTEGER NULL,
    "ContractId" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "Due" TEXT NULL,
    "Estimated" INTEGER NULL,
    "EstimatedEndDate" TEXT NULL,
    "LastModified" TEXT NULL,
    "LastStateUpdateId" INTEGER NULL,
    "LastUpdateId" INTEGER NULL,
    "LeadId" INTEGER NULL,
    "LocationId" INTEGER NULL,
    "Name" TEXT NULL,
    "Number" TEXT NULL,
    "OnScene" TEXT NULL,
    "PmRuleId" INTEGER NULL,
    "PriorityId" INTEGER NULL,
    "Requester" TEXT NULL,
    "RequesterContact" TEXT NULL,
    "Scheduled" TEXT NULL,
    "SrId" INTEGER NULL,
    "StateId" INTEGER NULL,
    "TotalActivityMinutes" INTEGER NOT NULL,
    "TotalBillableLaborMinutes" INTEGER NOT NULL,
    "UpdateNotes" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Warn" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WT_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WT_EntityCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "EntityCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WT_EntityState_StateId" FOREIGN KEY ("StateId") REFERENCES "EntityState" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WT_EntityUpdate_LastUpdateId" FOREIGN KEY ("LastUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WT_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WT_PMRule_PmRuleId" FOREIGN KEY ("PmRuleId") REFERENCES "PMRule" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WT_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WT_Person_LeadId" FOREIGN KEY ("LeadId") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WT_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WT_Priority_PriorityId" FOREIGN KEY ("PriorityId") REFERENCES "Priority" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WT_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WT_StateUpdateRecord_LastStateUpdateId" FOREIGN KEY ("LastStateUpdateId") REFERENCES "StateUpdateRecord" ("Id") ON DELETE SET NULL
);

CREATE TABLE "WTAssignee" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WTAssignee" PRIMARY KEY AUTOINCREMENT,
    "Uuid" TEXT NULL,
    "WtId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "UserId" INTEGER NULL,
    CONSTRAINT "FK_WTAssignee_Person_UserId" FOREIGN KEY ("UserId") REFERENCES "Person" ("Id"),
    CONSTRAINT "FK_WTAssignee_WT_WtId" FOREIGN KEY ("WtId") REFERENCES "WT" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WTDeviceIssue" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WTDeviceIssue" PRIMARY KEY AUTOINCREMENT,
    "DeviceIssueId" INTEGER NOT NULL,
    "Uuid" TEXT NULL,
    "WtId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WTDeviceIssue_DeviceIssue_DeviceIssueId" FOREIGN KEY ("DeviceIssueId") REFERENCES "DeviceIssue" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WTDeviceIssue_WT_WtId" FOREIGN KEY ("WtId") REFERENCES "WT" ("Id") ON DELETE CASCADE
);

CREATE TABLE "Task" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Task" PRIMARY KEY AUTOINCREMENT,
    "AllowOverride" INTEGER NOT NULL,
    "CalendarDurationDays" INTEGER NOT NULL,
    "Color" INTEGER NULL,
    "Completed" TEXT NULL,
    "CompletedById" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "Description" TEXT NULL,
    "DueDate" TEXT NULL,
    "EstimatedMinutes" INTEGER NOT NULL,
    "ExternalNumber" TEXT NULL,
    "FirstProgress" TEXT NULL,
    "FormId" INTEGER NULL,
    "FormDataId" INTEGER NULL,
    "FormImageId" INTEGER NULL,
    "LastCompletionUpdateId" INTEGER NULL,
    "LastModified" TEXT NULL,
    "Moved" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "Optional" INTEGER NOT NULL,
    "OrderNum" INTEGER NOT NULL,
    "Orphaned" INTEGER NOT NULL,
    "PlannedStart" TEXT NULL,
    "PageNum" INTEGER NULL,
    "Progress" INTEGER NULL,
    "Repeating" INTEGER NOT NULL,
    "Status" TEXT NULL,
    "StatusReasonId" INTEGER NULL,
    "TaskSetId" INTEGER NULL,
    "TaskTemplateId" INTEGER NULL,
    "TimesCompleted" INTEGER NOT NULL,
    "UnitOfMeasure" TEXT NULL,
    "UnitsEstimate" REAL NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "Uuid" TEXT NULL,
    "WorkDurationMinutes" INTEGER NOT NULL,
    "DTYPE" TEXT NOT NULL,
    "SRFormTask_SrId" INTEGER NULL,
    "WtId" INTEGER NULL,
    "AssetId" INTEGER NULL,
    "Comment" TEXT NULL,
    "DeviceId" INTEGER NULL,
    "DeviceBuildId" INTEGER NULL,
    "FollowupSrId" INTEGER NULL,
    "LocationId" INTEGER NULL,
    "ReferencedModelVersion" INTEGER NULL,
    "ImmsTask_SrId" INTEGER NULL,
    "CertificationDate" TEXT NULL,
    "CertifiedById" INTEGER NULL,
    "FormResult" TEXT NULL,
    "FormSavedById" INTEGER NULL,
    "FormSavedDate" TEXT NULL,
    "RuleId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_Task_Asset_AssetId" FOREIGN KEY ("AssetId") REFERENCES "Asset" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Task_Device_DeviceId1" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id"),
    CONSTRAINT "FK_Task_EntityUpdate_LastCompletionUpdateId" FOREIGN KEY ("LastCompletionUpdateId") REFERENCES "EntityUpdate" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_Location_LocationId" FOREIGN KEY ("LocationId") REFERENCES "Location" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Task_PMRule_RuleId" FOREIGN KEY ("RuleId") REFERENCES "PMRule" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_Person_CertifiedById" FOREIGN KEY ("CertifiedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_Person_CompletedById" FOREIGN KEY ("CompletedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_Person_FormSavedById" FOREIGN KEY ("FormSavedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_SR_FollowupSrId" FOREIGN KEY ("FollowupSrId") REFERENCES "SR" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_SR_ImmsTask_SrId" FOREIGN KEY ("ImmsTask_SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Task_SR_SRFormTask_SrId" FOREIGN KEY ("SRFormTask_SrId") REFERENCES "SR" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Task_TaskSet_TaskSetId" FOREIGN KEY ("TaskSetId") REFERENCES "TaskSet" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Task_TaskStatusReason_StatusReasonId" FOREIGN KEY ("StatusReasonId") REFERENCES "TaskStatusReason" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_WT_WtId" FOREIGN KEY ("WtId") REFERENCES "WT" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Task_TaskTemplate_TaskTemplateId" FOREIGN KEY ("TaskTemplateId") REFERENCES "TaskTemplate" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_Task_WorkFormData_FormDataId" FOREIGN KEY ("FormDataId") REFERENCES "WorkFormData" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_WorkFormImage_FormImageId" FOREIGN KEY ("FormImageId") REFERENCES "WorkFormImage" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_Task_WorkForm_FormId" FOREIGN KEY ("FormId") REFERENCES "WorkForm" ("Id") ON DELETE SET NULL
);

CREATE TABLE "TaskWT" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskWT" PRIMARY KEY AUTOINCREMENT,
    "OrderNum" INTEGER NOT NULL,
    "TaskId" INTEGER NULL,
    "WtId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskWT_Task_TaskId" FOREIGN KEY ("TaskId") REFERENCES "Task" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskWT_WT_WtId" FOREIGN KEY ("WtId") REFERENCES "WT" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskSetEntityStateTaskTemplateLink" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskSetEntityStateTaskTemplateLink" PRIMARY KEY AUTOINCREMENT,
    "Optional" INTEGER NOT NULL,
    "Repeating" INTEGER NOT NULL,
    "TaskSetEntityStateId" INTEGER NULL,
    "TaskTemplateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskSetEntityStateTaskTemplateLink_TaskSetEntityStateLink_TaskSetEntityStateId" FOREIGN KEY ("TaskSetEntityStateId") REFERENCES "TaskSetEntityStateLink" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskSetEntityStateTaskTemplateLink_TaskTemplate_TaskTemplateId" FOREIGN KEY ("TaskTemplateId") REFERENCES "TaskTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskTemplate" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskTemplate" PRIMARY KEY AUTOINCREMENT,
    "AllowPercentComplete" INTEGER NOT NULL,
    "AllowSkip" INTEGER NOT NULL,
    "Color" INTEGER NULL,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DefaultDurationMinutes" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "MinimumDurationMinutes" INTEGER NOT NULL,
    "Name" TEXT NULL,
    "NormalCrewSize" INTEGER NOT NULL,
    "OrderNum" INTEGER NOT NULL,
    "PermissionId" INTEGER NULL,
    "TypeId" INTEGER NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "ContractId" INTEGER NULL,
    "FormId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "TemplateId" INTEGER NULL,
    CONSTRAINT "FK_TaskTemplate_Contract_ContractId" FOREIGN KEY ("ContractId") REFERENCES "Contract" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskTemplate_Permission_PermissionId" FOREIGN KEY ("PermissionId") REFERENCES "Permission" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_TaskTemplate_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_TaskTemplate_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_TaskTemplate_TaskTemplateType_TypeId" FOREIGN KEY ("TypeId") REFERENCES "TaskTemplateType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskTemplate_WorkForm_FormId" FOREIGN KEY ("FormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskTemplateAttributeChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskTemplateAttributeChoice" PRIMARY KEY AUTOINCREMENT,
    "AttributeChoiceId" INTEGER NOT NULL,
    "TaskTemplateId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskTemplateAttributeChoice_AttributeChoice_AttributeChoiceId" FOREIGN KEY ("AttributeChoiceId") REFERENCES "AttributeChoice" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskTemplateAttributeChoice_TaskTemplate_TaskTemplateId" FOREIGN KEY ("TaskTemplateId") REFERENCES "TaskTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskTemplateEavInclude" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskTemplateEavInclude" PRIMARY KEY AUTOINCREMENT,
    "AttributeId" INTEGER NULL,
    "Behavior" TEXT NULL,
    "TaskTemplateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskTemplateEavInclude_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskTemplateEavInclude_TaskTemplate_TaskTemplateId" FOREIGN KEY ("TaskTemplateId") REFERENCES "TaskTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskTemplateNoValueAttribute" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskTemplateNoValueAttribute" PRIMARY KEY AUTOINCREMENT,
    "AttributeId" INTEGER NULL,
    "TaskTemplateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskTemplateNoValueAttribute_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskTemplateNoValueAttribute_TaskTemplate_TaskTemplateId" FOREIGN KEY ("TaskTemplateId") REFERENCES "TaskTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "TaskToTaskTemplatePrecondition" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_TaskToTaskTemplatePrecondition" PRIMARY KEY AUTOINCREMENT,
    "LinkId" INTEGER NULL,
    "PrecedingTaskTemplateId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_TaskToTaskTemplatePrecondition_TaskSetEntityStateTaskTemplateLink_LinkId" FOREIGN KEY ("LinkId") REFERENCES "TaskSetEntityStateTaskTemplateLink" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_TaskToTaskTemplatePrecondition_TaskTemplate_PrecedingTaskTemplateId" FOREIGN KEY ("PrecedingTaskTemplateId") REFERENCES "TaskTemplate" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkForm" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkForm" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "CurrentId" INTEGER NULL,
    "Description" TEXT NULL,
    "Disabled" INTEGER NOT NULL,
    "LastModified" TEXT NULL,
    "Name" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkForm_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkForm_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkForm_WorkFormRevision_CurrentId" FOREIGN KEY ("CurrentId") REFERENCES "WorkFormRevision" ("Id") ON DELETE SET NULL
);

CREATE TABLE "WorkFormCategoryLink" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormCategoryLink" PRIMARY KEY AUTOINCREMENT,
    "FormId" INTEGER NOT NULL,
    "CategoryId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormCategoryLink_WorkFormCategory_CategoryId" FOREIGN KEY ("CategoryId") REFERENCES "WorkFormCategory" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormCategoryLink_WorkForm_FormId" FOREIGN KEY ("FormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NOT NULL,
    "WorkFormId" INTEGER NOT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormDeviceType_WorkForm_WorkFormId" FOREIGN KEY ("WorkFormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormRevision" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormRevision" PRIMARY KEY AUTOINCREMENT,
    "AllowsBulkComplete" INTEGER NOT NULL,
    "AllowsFieldSrCreation" INTEGER NOT NULL,
    "Comment" TEXT NULL,
    "Estimate" INTEGER NOT NULL,
    "FormId" INTEGER NULL,
    "RequiresFormResult" INTEGER NOT NULL,
    "Revision" INTEGER NOT NULL,
    "Sealed" INTEGER NOT NULL,
    "Updated" TEXT NULL,
    "DTYPE" TEXT NOT NULL,
    "FileMetaDataId" INTEGER NULL,
    "FileName" TEXT NULL,
    "PowerDbGuid" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormRevision_FileMetaData_FileMetaDataId" FOREIGN KEY ("FileMetaDataId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormRevision_WorkForm_FormId" FOREIGN KEY ("FormId") REFERENCES "WorkForm" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormData" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormData" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "DateCompleted" TEXT NULL,
    "DeviceId" INTEGER NULL,
    "LastModified" TEXT NULL,
    "RevisionId" INTEGER NULL,
    "SrId" INTEGER NULL,
    "TaskId" INTEGER NULL,
    "Updated" TEXT NULL,
    "Uuid" TEXT NULL,
    "WtId" INTEGER NULL,
    "DTYPE" TEXT NOT NULL,
    "Comment" TEXT NULL,
    "FormResult" TEXT NULL,
    "FileId" INTEGER NULL,
    "FileName" TEXT NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormData_Device_DeviceId" FOREIGN KEY ("DeviceId") REFERENCES "Device" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkFormData_FileMetaData_FileId" FOREIGN KEY ("FileId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormData_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkFormData_SR_SrId" FOREIGN KEY ("SrId") REFERENCES "SR" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkFormData_Task_TaskId" FOREIGN KEY ("TaskId") REFERENCES "Task" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormData_WT_WtId" FOREIGN KEY ("WtId") REFERENCES "WT" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkFormData_WorkFormRevision_RevisionId" FOREIGN KEY ("RevisionId") REFERENCES "WorkFormRevision" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormImage" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormImage" PRIMARY KEY AUTOINCREMENT,
    "Created" TEXT NULL,
    "CreatedById" INTEGER NULL,
    "FileId" INTEGER NULL,
    "FileName" TEXT NULL,
    "LastModified" TEXT NULL,
    "RevisionId" INTEGER NULL,
    "Type" TEXT NULL,
    "Updated" TEXT NULL,
    "UpdatedById" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormImage_FileMetaData_FileId" FOREIGN KEY ("FileId") REFERENCES "FileMetaData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormImage_Person_CreatedById" FOREIGN KEY ("CreatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkFormImage_Person_UpdatedById" FOREIGN KEY ("UpdatedById") REFERENCES "Person" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkFormImage_WorkFormRevision_RevisionId" FOREIGN KEY ("RevisionId") REFERENCES "WorkFormRevision" ("Id") ON DELETE SET NULL
);

CREATE TABLE "WorkFormSection" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormSection" PRIMARY KEY AUTOINCREMENT,
    "Description" TEXT NULL,
    "LastModified" TEXT NULL,
    "Layout" TEXT NULL,
    "Name" TEXT NULL,
    "OrderNum" INTEGER NOT NULL,
    "ParentSectionId" INTEGER NULL,
    "PrintConfig" TEXT NULL,
    "RevisionId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormSection_WorkFormRevision_RevisionId" FOREIGN KEY ("RevisionId") REFERENCES "WorkFormRevision" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormSection_WorkFormSection_ParentSectionId" FOREIGN KEY ("ParentSectionId") REFERENCES "WorkFormSection" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormDataFile" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormDataFile" PRIMARY KEY AUTOINCREMENT,
    "ValueId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SnapshotId" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_WorkFormDataFile_EavFile_ValueId" FOREIGN KEY ("ValueId") REFERENCES "EavFile" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormDataFile_WorkFormData_SnapshotId" FOREIGN KEY ("SnapshotId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormValueChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormValueChoice" PRIMARY KEY AUTOINCREMENT,
    "FormDataId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "ValueId" INTEGER NULL,
    CONSTRAINT "FK_WorkFormValueChoice_AttributeChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_WorkFormValueChoice_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormValueChoice_WorkFormData_FormDataId" FOREIGN KEY ("FormDataId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormValueDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormValueDatetime" PRIMARY KEY AUTOINCREMENT,
    "FormDataId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_WorkFormValueDatetime_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormValueDatetime_WorkFormData_FormDataId" FOREIGN KEY ("FormDataId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormValueDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormValueDouble" PRIMARY KEY AUTOINCREMENT,
    "FormDataId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" REAL NOT NULL,
    CONSTRAINT "FK_WorkFormValueDouble_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormValueDouble_WorkFormData_FormDataId" FOREIGN KEY ("FormDataId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormValueLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormValueLong" PRIMARY KEY AUTOINCREMENT,
    "FormDataId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormValueLong_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormValueLong_WorkFormData_FormDataId" FOREIGN KEY ("FormDataId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormValueString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormValueString" PRIMARY KEY AUTOINCREMENT,
    "FormDataId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Uuid" TEXT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "FK_WorkFormValueString_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormValueString_WorkFormData_FormDataId" FOREIGN KEY ("FormDataId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormAttribute" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormAttribute" PRIMARY KEY AUTOINCREMENT,
    "BindingKey" TEXT NULL,
    "Order" INTEGER NULL,
    "PassConditionId" INTEGER NULL,
    "SectionId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "AttributeId" INTEGER NULL,
    "Behavior" TEXT NULL,
    "ChoiceDefaultValueId" INTEGER NULL,
    "DefaultFileId" INTEGER NULL,
    "DefaultValue" TEXT NULL,
    "Formula" TEXT NULL,
    "InstanceCountMax" INTEGER NULL,
    "LastModified" TEXT NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_WorkFormAttribute_AttributeChoice_ChoiceDefaultValueId" FOREIGN KEY ("ChoiceDefaultValueId") REFERENCES "AttributeChoice" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkFormAttribute_EavAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "EavAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormAttribute_FileMetaData_DefaultFileId" FOREIGN KEY ("DefaultFileId") REFERENCES "FileMetaData" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_WorkFormAttribute_ValueRange_PassConditionId" FOREIGN KEY ("PassConditionId") REFERENCES "ValueRange" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormAttribute_WorkFormSection_SectionId" FOREIGN KEY ("SectionId") REFERENCES "WorkFormSection" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormSectionDeviceType" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormSectionDeviceType" PRIMARY KEY AUTOINCREMENT,
    "DeviceTypeId" INTEGER NULL,
    "SectionId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormSectionDeviceType_DeviceType_DeviceTypeId" FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormSectionDeviceType_WorkFormSection_SectionId" FOREIGN KEY ("SectionId") REFERENCES "WorkFormSection" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormDataChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormDataChoice" PRIMARY KEY AUTOINCREMENT,
    "ValueId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SnapshotId" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_WorkFormDataChoice_WorkFormData_SnapshotId" FOREIGN KEY ("SnapshotId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormDataChoice_WorkFormValueChoice_ValueId" FOREIGN KEY ("ValueId") REFERENCES "WorkFormValueChoice" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormDataDatetime" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormDataDatetime" PRIMARY KEY AUTOINCREMENT,
    "ValueId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SnapshotId" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_WorkFormDataDatetime_WorkFormData_SnapshotId" FOREIGN KEY ("SnapshotId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormDataDatetime_WorkFormValueDatetime_ValueId" FOREIGN KEY ("ValueId") REFERENCES "WorkFormValueDatetime" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormDataDouble" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormDataDouble" PRIMARY KEY AUTOINCREMENT,
    "ValueId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SnapshotId" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_WorkFormDataDouble_WorkFormData_SnapshotId" FOREIGN KEY ("SnapshotId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormDataDouble_WorkFormValueDouble_ValueId" FOREIGN KEY ("ValueId") REFERENCES "WorkFormValueDouble" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormDataLong" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormDataLong" PRIMARY KEY AUTOINCREMENT,
    "ValueId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SnapshotId" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_WorkFormDataLong_WorkFormData_SnapshotId" FOREIGN KEY ("SnapshotId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormDataLong_WorkFormValueLong_ValueId" FOREIGN KEY ("ValueId") REFERENCES "WorkFormValueLong" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormDataString" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormDataString" PRIMARY KEY AUTOINCREMENT,
    "ValueId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    "SnapshotId" INTEGER NULL,
    "Uuid" TEXT NULL,
    CONSTRAINT "FK_WorkFormDataString_WorkFormData_SnapshotId" FOREIGN KEY ("SnapshotId") REFERENCES "WorkFormData" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormDataString_WorkFormValueString_ValueId" FOREIGN KEY ("ValueId") REFERENCES "WorkFormValueString" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormSectionCondition" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormSectionCondition" PRIMARY KEY AUTOINCREMENT,
    "AttributeId" INTEGER NULL,
    "SectionId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormSectionCondition_WorkFormAttribute_AttributeId" FOREIGN KEY ("AttributeId") REFERENCES "WorkFormAttribute" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormSectionCondition_WorkFormSection_SectionId" FOREIGN KEY ("SectionId") REFERENCES "WorkFormSection" ("Id") ON DELETE CASCADE
);

CREATE TABLE "WorkFormSectionConditionChoice" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_WorkFormSectionConditionChoice" PRIMARY KEY AUTOINCREMENT,
    "ChoiceId" INTEGER NULL,
    "ConditionId" INTEGER NULL,
    "SyncId" INTEGER NULL,
    "SyncStatus" INTEGER NOT NULL,
    CONSTRAINT "FK_WorkFormSectionConditionChoice_AttributeChoice_ChoiceId" FOREIGN KEY ("ChoiceId") REFERENCES "AttributeChoice" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_WorkFormSectionConditionChoice_WorkFormSectionCondition_ConditionId" FOREIGN KEY ("ConditionId") REFERENCES "WorkFormSectionCondition" ("Id") ON DELETE CASCADE
);

CREATE INDEX "IX_Activity_AssigneeId_StartDate" ON "Activity" ("AssigneeId", "StartDate");

CREATE UNIQUE INDEX "IX_Activity_BillableLaborId" ON "Activity" ("BillableLaborId");

CREATE INDEX "IX_Activity_CategoryId" ON "Activity" ("CategoryId");

CREATE INDEX "IX_Activity_ContractId" ON "Activity" ("ContractId");

CREATE INDEX "IX_Activity_SrId" ON "Activity" ("SrId");

CREATE UNIQUE INDEX "IX_Activity_SyncId" ON "Activity" ("SyncId");

CREATE INDEX "IX_Activity_TaskId" ON "Activity" ("TaskId");

CREATE INDEX "IX_Activity_UpdateId" ON "Activity" ("UpdateId");

CREATE UNIQUE INDEX "IX_Activity_Uuid" ON "Activity" ("Uuid");

CREATE INDEX "IX_Activity_WtId" ON "Activity" ("WtId");

CREATE INDEX "IX_ActivityCategory_Name_Type" ON "ActivityCategory" ("Name", "Type");

CREATE UNIQUE INDEX "IX_ActivityCategory_SyncId" ON "ActivityCategory" ("SyncId");

CREATE INDEX "IX_AssemblyTemplate_CreatedById" ON "AssemblyTemplate" ("CreatedById");

CREATE INDEX "IX_AssemblyTemplate_DeviceTypeId" ON "AssemblyTemplate" ("DeviceTypeId");

CREATE UNIQUE INDEX "IX_AssemblyTemplate_SyncId" ON "AssemblyTemplate" ("SyncId");

CREATE INDEX "IX_AssemblyTemplateElement_ElementPeerId" ON "AssemblyTemplateElement" ("ElementPeerId");

CREATE INDEX "IX_AssemblyTemplateElement_ElementPortTypeId" ON "AssemblyTemplateElement" ("ElementPortTypeId");

CREATE INDEX "IX_AssemblyTemplateElement_FollowLinkPeerId" ON "AssemblyTemplateElement" ("FollowLinkPeerId");

CREATE INDEX "IX_AssemblyTemplateElement_LinkTypeId" ON "AssemblyTemplateElement" ("LinkTypeId");

CREATE INDEX "IX_AssemblyTemplateElement_ParentId" ON "AssemblyTemplateElement" ("ParentId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElement_SyncId" ON "AssemblyTemplateElement" ("SyncId");

CREATE INDEX "IX_AssemblyTemplateElement_TargetElementPeerId" ON "AssemblyTemplateElement" ("TargetElementPeerId");

CREATE INDEX "IX_AssemblyTemplateElement_TargetPortTypeId" ON "AssemblyTemplateElement" ("TargetPortTypeId");

CREATE INDEX "IX_AssemblyTemplateElement_TemplateId" ON "AssemblyTemplateElement" ("TemplateId");

CREATE INDEX "IX_AssemblyTemplateElement_TypeId" ON "AssemblyTemplateElement" ("TypeId");

CREATE INDEX "IX_AssemblyTemplateElementAttributeChoice_AttributeId_ValueId" ON "AssemblyTemplateElementAttributeChoice" ("AttributeId", "ValueId");

CREATE INDEX "IX_AssemblyTemplateElementAttributeChoice_ElementId" ON "AssemblyTemplateElementAttributeChoice" ("ElementId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeChoice_SyncId" ON "AssemblyTemplateElementAttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeChoice_Uuid" ON "AssemblyTemplateElementAttributeChoice" ("Uuid");

CREATE INDEX "IX_AssemblyTemplateElementAttributeChoice_ValueId" ON "AssemblyTemplateElementAttributeChoice" ("ValueId");

CREATE INDEX "IX_AssemblyTemplateElementAttributeChoiceCondition_ChoiceId" ON "AssemblyTemplateElementAttributeChoiceCondition" ("ChoiceId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeChoiceCondition_SyncId" ON "AssemblyTemplateElementAttributeChoiceCondition" ("SyncId");

CREATE INDEX "IX_AssemblyTemplateElementAttributeChoiceCondition_TemplateElementId" ON "AssemblyTemplateElementAttributeChoiceCondition" ("TemplateElementId");

CREATE INDEX "IX_AssemblyTemplateElementAttributeDatetime_AttributeId_Value" ON "AssemblyTemplateElementAttributeDatetime" ("AttributeId", "Value");

CREATE INDEX "IX_AssemblyTemplateElementAttributeDatetime_ElementId" ON "AssemblyTemplateElementAttributeDatetime" ("ElementId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeDatetime_SyncId" ON "AssemblyTemplateElementAttributeDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeDatetime_Uuid" ON "AssemblyTemplateElementAttributeDatetime" ("Uuid");

CREATE INDEX "IX_AssemblyTemplateElementAttributeDouble_AttributeId_Value" ON "AssemblyTemplateElementAttributeDouble" ("AttributeId", "Value");

CREATE INDEX "IX_AssemblyTemplateElementAttributeDouble_ElementId" ON "AssemblyTemplateElementAttributeDouble" ("ElementId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeDouble_SyncId" ON "AssemblyTemplateElementAttributeDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeDouble_Uuid" ON "AssemblyTemplateElementAttributeDouble" ("Uuid");

CREATE INDEX "IX_AssemblyTemplateElementAttributeLong_AttributeId_Value" ON "AssemblyTemplateElementAttributeLong" ("AttributeId", "Value");

CREATE INDEX "IX_AssemblyTemplateElementAttributeLong_ElementId" ON "AssemblyTemplateElementAttributeLong" ("ElementId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeLong_SyncId" ON "AssemblyTemplateElementAttributeLong" ("SyncId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeLong_Uuid" ON "AssemblyTemplateElementAttributeLong" ("Uuid");

CREATE INDEX "IX_AssemblyTemplateElementAttributeString_AttributeId" ON "AssemblyTemplateElementAttributeString" ("AttributeId");

CREATE INDEX "IX_AssemblyTemplateElementAttributeString_ElementId" ON "AssemblyTemplateElementAttributeString" ("ElementId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeString_SyncId" ON "AssemblyTemplateElementAttributeString" ("SyncId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementAttributeString_Uuid" ON "AssemblyTemplateElementAttributeString" ("Uuid");

CREATE INDEX "IX_AssemblyTemplateElementLinkEavValueMatch_AttributeId" ON "AssemblyTemplateElementLinkEavValueMatch" ("AttributeId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementLinkEavValueMatch_SyncId" ON "AssemblyTemplateElementLinkEavValueMatch" ("SyncId");

CREATE INDEX "IX_AssemblyTemplateElementLinkEavValueMatch_TemplateElementId" ON "AssemblyTemplateElementLinkEavValueMatch" ("TemplateElementId");

CREATE INDEX "IX_AssemblyTemplateElementLinkEavValueMatch_TypeId" ON "AssemblyTemplateElementLinkEavValueMatch" ("TypeId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementLinkTargetType_SyncId" ON "AssemblyTemplateElementLinkTargetType" ("SyncId");

CREATE UNIQUE INDEX "IX_AssemblyTemplateElementLinkTargetType_TargetTypeId_TemplateElementId" ON "AssemblyTemplateElementLinkTargetType" ("TargetTypeId", "TemplateElementId");

CREATE INDEX "IX_AssemblyTemplateElementLinkTargetType_TemplateElementId" ON "AssemblyTemplateElementLinkTargetType" ("TemplateElementId");

CREATE INDEX "IX_Asset_AssignedToId" ON "Asset" ("AssignedToId");

CREATE INDEX "IX_Asset_ConditionCodeId" ON "Asset" ("ConditionCodeId");

CREATE INDEX "IX_Asset_ConfirmById" ON "Asset" ("ConfirmById");

CREATE INDEX "IX_Asset_CreatedById" ON "Asset" ("CreatedById");

CREATE UNIQUE INDEX "IX_Asset_LastStateUpdateId" ON "Asset" ("LastStateUpdateId");

CREATE UNIQUE INDEX "IX_Asset_LastUpdateId" ON "Asset" ("LastUpdateId");

CREATE INDEX "IX_Asset_Lease_LeaseVendorId" ON "Asset" ("Lease_LeaseVendorId");

CREATE INDEX "IX_Asset_LocationId" ON "Asset" ("LocationId");

CREATE INDEX "IX_Asset_ModelId_Name" ON "Asset" ("ModelId", "Name");

CREATE INDEX "IX_Asset_ModelId_StateId_LocationId" ON "Asset" ("ModelId", "StateId", "LocationId");

CREATE UNIQUE INDEX "IX_Asset_OwnerId_Tag" ON "Asset" ("OwnerId", "Tag");

CREATE INDEX "IX_Asset_ParentId" ON "Asset" ("ParentId");

CREATE INDEX "IX_Asset_Purchase_PurchaseVendorId" ON "Asset" ("Purchase_PurchaseVendorId");

CREATE INDEX "IX_Asset_SerialNum" ON "Asset" ("SerialNum");

CREATE INDEX "IX_Asset_StateId" ON "Asset" ("StateId");

CREATE UNIQUE INDEX "IX_Asset_SyncId" ON "Asset" ("SyncId");

CREATE INDEX "IX_Asset_UpdatedById" ON "Asset" ("UpdatedById");

CREATE UNIQUE INDEX "IX_Asset_Uuid" ON "Asset" ("Uuid");

CREATE INDEX "IX_Asset_Warranty_WarrantyVendorId" ON "Asset" ("Warranty_WarrantyVendorId");

CREATE INDEX "IX_AssetAttributeChoice_AssetId" ON "AssetAttributeChoice" ("AssetId");

CREATE INDEX "IX_AssetAttributeChoice_AttributeId_ValueId" ON "AssetAttributeChoice" ("AttributeId", "ValueId");

CREATE UNIQUE INDEX "IX_AssetAttributeChoice_SyncId" ON "AssetAttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetAttributeChoice_Uuid" ON "AssetAttributeChoice" ("Uuid");

CREATE INDEX "IX_AssetAttributeChoice_ValueId" ON "AssetAttributeChoice" ("ValueId");

CREATE UNIQUE INDEX "IX_AssetAttributeContract_AttributeId_ContractId" ON "AssetAttributeContract" ("AttributeId", "ContractId");

CREATE INDEX "IX_AssetAttributeContract_ContractId" ON "AssetAttributeContract" ("ContractId");

CREATE UNIQUE INDEX "IX_AssetAttributeContract_SyncId" ON "AssetAttributeContract" ("SyncId");

CREATE INDEX "IX_AssetAttributeDatetime_AssetId" ON "AssetAttributeDatetime" ("AssetId");

CREATE INDEX "IX_AssetAttributeDatetime_AttributeId_Value" ON "AssetAttributeDatetime" ("AttributeId", "Value");

CREATE UNIQUE INDEX "IX_AssetAttributeDatetime_SyncId" ON "AssetAttributeDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetAttributeDatetime_Uuid" ON "AssetAttributeDatetime" ("Uuid");

CREATE INDEX "IX_AssetAttributeDouble_AssetId" ON "AssetAttributeDouble" ("AssetId");

CREATE INDEX "IX_AssetAttributeDouble_AttributeId_Value" ON "AssetAttributeDouble" ("AttributeId", "Value");

CREATE UNIQUE INDEX "IX_AssetAttributeDouble_SyncId" ON "AssetAttributeDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetAttributeDouble_Uuid" ON "AssetAttributeDouble" ("Uuid");

CREATE INDEX "IX_AssetAttributeLong_AssetId" ON "AssetAttributeLong" ("AssetId");

CREATE INDEX "IX_AssetAttributeLong_AttributeId_Value" ON "AssetAttributeLong" ("AttributeId", "Value");

CREATE UNIQUE INDEX "IX_AssetAttributeLong_SyncId" ON "AssetAttributeLong" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetAttributeLong_Uuid" ON "AssetAttributeLong" ("Uuid");

CREATE INDEX "IX_AssetAttributeString_AssetId" ON "AssetAttributeString" ("AssetId");

CREATE INDEX "IX_AssetAttributeString_AttributeId" ON "AssetAttributeString" ("AttributeId");

CREATE UNIQUE INDEX "IX_AssetAttributeString_SyncId" ON "AssetAttributeString" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetAttributeString_Uuid" ON "AssetAttributeString" ("Uuid");

CREATE INDEX "IX_AssetConditionCode_CreatedById" ON "AssetConditionCode" ("CreatedById");

CREATE INDEX "IX_AssetConditionCode_DisposalConditionCodeId" ON "AssetConditionCode" ("DisposalConditionCodeId");

CREATE UNIQUE INDEX "IX_AssetConditionCode_Name_Compliance" ON "AssetConditionCode" ("Name", "Compliance");

CREATE UNIQUE INDEX "IX_AssetConditionCode_SupplyConditionCodeId_DisposalConditionCodeId_Compliance" ON "AssetConditionCode" ("SupplyConditionCodeId", "DisposalConditionCodeId", "Compliance");

CREATE UNIQUE INDEX "IX_AssetConditionCode_SyncId" ON "AssetConditionCode" ("SyncId");

CREATE INDEX "IX_AssetConditionCode_UpdatedById" ON "AssetConditionCode" ("UpdatedById");

CREATE INDEX "IX_AssetConditionCode_Usability" ON "AssetConditionCode" ("Usability");

CREATE UNIQUE INDEX "IX_AssetContract_AssetId_ContractId" ON "AssetContract" ("AssetId", "ContractId");

CREATE INDEX "IX_AssetContract_ContractId_AssetId" ON "AssetContract" ("ContractId", "AssetId");

CREATE UNIQUE INDEX "IX_AssetContract_SyncId" ON "AssetContract" ("SyncId");

CREATE INDEX "IX_AssetContractHistory_AssetId" ON "AssetContractHistory" ("AssetId");

CREATE INDEX "IX_AssetContractHistory_ContractId" ON "AssetContractHistory" ("ContractId");

CREATE INDEX "IX_AssetContractHistory_EndUpdateId" ON "AssetContractHistory" ("EndUpdateId");

CREATE INDEX "IX_AssetContractHistory_StartUpdateId" ON "AssetContractHistory" ("StartUpdateId");

CREATE UNIQUE INDEX "IX_AssetContractHistory_SyncId" ON "AssetContractHistory" ("SyncId");

CREATE INDEX "IX_AssetHistory_AssetId" ON "AssetHistory" ("AssetId");

CREATE INDEX "IX_AssetHistory_AssignedToId" ON "AssetHistory" ("AssignedToId");

CREATE INDEX "IX_AssetHistory_ConditionCodeId" ON "AssetHistory" ("ConditionCodeId");

CREATE INDEX "IX_AssetHistory_ConfirmById" ON "AssetHistory" ("ConfirmById");

CREATE INDEX "IX_AssetHistory_CreatedById" ON "AssetHistory" ("CreatedById");

CREATE INDEX "IX_AssetHistory_Journal_UserId" ON "AssetHistory" ("Journal_UserId");

CREATE UNIQUE INDEX "IX_AssetHistory_LastStateUpdateId" ON "AssetHistory" ("LastStateUpdateId");

CREATE UNIQUE INDEX "IX_AssetHistory_LastUpdateId" ON "AssetHistory" ("LastUpdateId");

CREATE INDEX "IX_AssetHistory_Lease_LeaseVendorId" ON "AssetHistory" ("Lease_LeaseVendorId");

CREATE INDEX "IX_AssetHistory_LocationId" ON "AssetHistory" ("LocationId");

CREATE INDEX "IX_AssetHistory_MaterializedPath_Path" ON "AssetHistory" ("MaterializedPath_Path");

CREATE INDEX "IX_AssetHistory_ModelId" ON "AssetHistory" ("ModelId");

CREATE INDEX "IX_AssetHistory_OwnerId" ON "AssetHistory" ("OwnerId");

CREATE INDEX "IX_AssetHistory_ParentId" ON "AssetHistory" ("ParentId");

CREATE INDEX "IX_AssetHistory_PreviousId" ON "AssetHistory" ("PreviousId");

CREATE INDEX "IX_AssetHistory_Purchase_PurchaseVendorId" ON "AssetHistory" ("Purchase_PurchaseVendorId");

CREATE INDEX "IX_AssetHistory_StateId" ON "AssetHistory" ("StateId");

CREATE UNIQUE INDEX "IX_AssetHistory_SyncId" ON "AssetHistory" ("SyncId");

CREATE INDEX "IX_AssetHistory_UpdatedById" ON "AssetHistory" ("UpdatedById");

CREATE INDEX "IX_AssetHistory_Warranty_WarrantyVendorId" ON "AssetHistory" ("Warranty_WarrantyVendorId");

CREATE INDEX "IX_AssetHistoryChoice_AttributeId_ValueId" ON "AssetHistoryChoice" ("AttributeId", "ValueId");

CREATE INDEX "IX_AssetHistoryChoice_HistoryId" ON "AssetHistoryChoice" ("HistoryId");

CREATE UNIQUE INDEX "IX_AssetHistoryChoice_SyncId" ON "AssetHistoryChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetHistoryChoice_Uuid" ON "AssetHistoryChoice" ("Uuid");

CREATE INDEX "IX_AssetHistoryChoice_ValueId" ON "AssetHistoryChoice" ("ValueId");

CREATE INDEX "IX_AssetHistoryDatetime_AttributeId_Value" ON "AssetHistoryDatetime" ("AttributeId", "Value");

CREATE INDEX "IX_AssetHistoryDatetime_HistoryId" ON "AssetHistoryDatetime" ("HistoryId");

CREATE UNIQUE INDEX "IX_AssetHistoryDatetime_SyncId" ON "AssetHistoryDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetHistoryDatetime_Uuid" ON "AssetHistoryDatetime" ("Uuid");

CREATE INDEX "IX_AssetHistoryDouble_AttributeId_Value" ON "AssetHistoryDouble" ("AttributeId", "Value");

CREATE INDEX "IX_AssetHistoryDouble_HistoryId" ON "AssetHistoryDouble" ("HistoryId");

CREATE UNIQUE INDEX "IX_AssetHistoryDouble_SyncId" ON "AssetHistoryDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetHistoryDouble_Uuid" ON "AssetHistoryDouble" ("Uuid");

CREATE INDEX "IX_AssetHistoryLong_AttributeId_Value" ON "AssetHistoryLong" ("AttributeId", "Value");

CREATE INDEX "IX_AssetHistoryLong_HistoryId" ON "AssetHistoryLong" ("HistoryId");

CREATE UNIQUE INDEX "IX_AssetHistoryLong_SyncId" ON "AssetHistoryLong" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetHistoryLong_Uuid" ON "AssetHistoryLong" ("Uuid");

CREATE INDEX "IX_AssetHistoryString_AttributeId" ON "AssetHistoryString" ("AttributeId");

CREATE INDEX "IX_AssetHistoryString_HistoryId" ON "AssetHistoryString" ("HistoryId");

CREATE UNIQUE INDEX "IX_AssetHistoryString_SyncId" ON "AssetHistoryString" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetHistoryString_Uuid" ON "AssetHistoryString" ("Uuid");

CREATE INDEX "IX_AssetIssue_AssetId" ON "AssetIssue" ("AssetId");

CREATE INDEX "IX_AssetIssue_AssetModelId" ON "AssetIssue" ("AssetModelId");

CREATE INDEX "IX_AssetIssue_AssetModelManufacturerId" ON "AssetIssue" ("AssetModelManufacturerId");

CREATE INDEX "IX_AssetIssue_AssetOwnerId" ON "AssetIssue" ("AssetOwnerId");

CREATE INDEX "IX_AssetIssue_AssetTypeId" ON "AssetIssue" ("AssetTypeId");

CREATE INDEX "IX_AssetIssue_CreatedById" ON "AssetIssue" ("CreatedById");

CREATE INDEX "IX_AssetIssue_DeviceId" ON "AssetIssue" ("DeviceId");

CREATE INDEX "IX_AssetIssue_DeviceIssueId" ON "AssetIssue" ("DeviceIssueId");

CREATE INDEX "IX_AssetIssue_DeviceTypeId" ON "AssetIssue" ("DeviceTypeId");

CREATE INDEX "IX_AssetIssue_LocationId" ON "AssetIssue" ("LocationId");

CREATE INDEX "IX_AssetIssue_LogId" ON "AssetIssue" ("LogId");

CREATE INDEX "IX_AssetIssue_ProblemCauseId" ON "AssetIssue" ("ProblemCauseId");

CREATE INDEX "IX_AssetIssue_ResolutionId" ON "AssetIssue" ("ResolutionId");

CREATE INDEX "IX_AssetIssue_SrContractId" ON "AssetIssue" ("SrContractId");

CREATE INDEX "IX_AssetIssue_SrId" ON "AssetIssue" ("SrId");

CREATE UNIQUE INDEX "IX_AssetIssue_SyncId" ON "AssetIssue" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetIssue_Uuid" ON "AssetIssue" ("Uuid");

CREATE INDEX "IX_AssetIssue_WtId" ON "AssetIssue" ("WtId");

CREATE INDEX "IX_AssetIssueJobLog_CancelRequestedById" ON "AssetIssueJobLog" ("CancelRequestedById");

CREATE INDEX "IX_AssetIssueJobLog_CreatedById" ON "AssetIssueJobLog" ("CreatedById");

CREATE UNIQUE INDEX "IX_AssetIssueJobLog_SyncId" ON "AssetIssueJobLog" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetIssueJobLog_Uuid" ON "AssetIssueJobLog" ("Uuid");

CREATE UNIQUE INDEX "IX_AssetIssueJobLogEntity_AssetIssueJobLogId_Entity_EntityType" ON "AssetIssueJobLogEntity" ("AssetIssueJobLogId", "Entity", "EntityType");

CREATE UNIQUE INDEX "IX_AssetIssueJobLogEntity_SyncId" ON "AssetIssueJobLogEntity" ("SyncId");

CREATE INDEX "IX_AssetIssueSymptom_AssetIssueId" ON "AssetIssueSymptom" ("AssetIssueId");

CREATE INDEX "IX_AssetIssueSymptom_SymptomId" ON "AssetIssueSymptom" ("SymptomId");

CREATE UNIQUE INDEX "IX_AssetIssueSymptom_SyncId" ON "AssetIssueSymptom" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetIssueSymptom_Uuid" ON "AssetIssueSymptom" ("Uuid");

CREATE INDEX "IX_AssetModel_ClearName" ON "AssetModel" ("ClearName");

CREATE INDEX "IX_AssetModel_CreatedById" ON "AssetModel" ("CreatedById");

CREATE UNIQUE INDEX "IX_AssetModel_ManufacturerId_Name" ON "AssetModel" ("ManufacturerId", "Name");

CREATE UNIQUE INDEX "IX_AssetModel_ManufacturerId_SkuNumber" ON "AssetModel" ("ManufacturerId", "SkuNumber");

CREATE UNIQUE INDEX "IX_AssetModel_ManufacturerId_Upc" ON "AssetModel" ("ManufacturerId", "Upc");

CREATE UNIQUE INDEX "IX_AssetModel_SyncId" ON "AssetModel" ("SyncId");

CREATE INDEX "IX_AssetModel_TypeId" ON "AssetModel" ("TypeId");

CREATE INDEX "IX_AssetModel_UpdatedById" ON "AssetModel" ("UpdatedById");

CREATE UNIQUE INDEX "IX_AssetModel_Uuid" ON "AssetModel" ("Uuid");

CREATE INDEX "IX_AssetModelAttributeChoice_AssetModelId" ON "AssetModelAttributeChoice" ("AssetModelId");

CREATE INDEX "IX_AssetModelAttributeChoice_AttributeId_ValueId" ON "AssetModelAttributeChoice" ("AttributeId", "ValueId");

CREATE UNIQUE INDEX "IX_AssetModelAttributeChoice_SyncId" ON "AssetModelAttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetModelAttributeChoice_Uuid" ON "AssetModelAttributeChoice" ("Uuid");

CREATE INDEX "IX_AssetModelAttributeChoice_ValueId" ON "AssetModelAttributeChoice" ("ValueId");

CREATE INDEX "IX_AssetModelAttributeDatetime_AssetModelId" ON "AssetModelAttributeDatetime" ("AssetModelId");

CREATE INDEX "IX_AssetModelAttributeDatetime_AttributeId_Value" ON "AssetModelAttributeDatetime" ("AttributeId", "Value");

CREATE UNIQUE INDEX "IX_AssetModelAttributeDatetime_SyncId" ON "AssetModelAttributeDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetModelAttributeDatetime_Uuid" ON "AssetModelAttributeDatetime" ("Uuid");

CREATE INDEX "IX_AssetModelAttributeDouble_AssetModelId" ON "AssetModelAttributeDouble" ("AssetModelId");

CREATE INDEX "IX_AssetModelAttributeDouble_AttributeId_Value" ON "AssetModelAttributeDouble" ("AttributeId", "Value");

CREATE UNIQUE INDEX "IX_AssetModelAttributeDouble_SyncId" ON "AssetModelAttributeDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetModelAttributeDouble_Uuid" ON "AssetModelAttributeDouble" ("Uuid");

CREATE INDEX "IX_AssetModelAttributeLong_AssetModelId" ON "AssetModelAttributeLong" ("AssetModelId");

CREATE INDEX "IX_AssetModelAttributeLong_AttributeId_Value" ON "AssetModelAttributeLong" ("AttributeId", "Value");

CREATE UNIQUE INDEX "IX_AssetModelAttributeLong_SyncId" ON "AssetModelAttributeLong" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetModelAttributeLong_Uuid" ON "AssetModelAttributeLong" ("Uuid");

CREATE INDEX "IX_AssetModelAttributeString_AssetModelId" ON "AssetModelAttributeString" ("AssetModelId");

CREATE INDEX "IX_AssetModelAttributeString_AttributeId" ON "AssetModelAttributeString" ("AttributeId");

CREATE UNIQUE INDEX "IX_AssetModelAttributeString_SyncId" ON "AssetModelAttributeString" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetModelAttributeString_Uuid" ON "AssetModelAttributeString" ("Uuid");

CREATE INDEX "IX_AssetType_BudgetCategoryId" ON "AssetType" ("BudgetCategoryId");

CREATE INDEX "IX_AssetType_CategoryId" ON "AssetType" ("CategoryId");

CREATE INDEX "IX_AssetType_CreatedById" ON "AssetType" ("CreatedById");

CREATE UNIQUE INDEX "IX_AssetType_Name" ON "AssetType" ("Name");

CREATE UNIQUE INDEX "IX_AssetType_SyncId" ON "AssetType" ("SyncId");

CREATE INDEX "IX_AssetType_UpdatedById" ON "AssetType" ("UpdatedById");

CREATE UNIQUE INDEX "IX_AssetType_Uuid" ON "AssetType" ("Uuid");

CREATE INDEX "IX_AssetTypeAttribute_AssetTypeId" ON "AssetTypeAttribute" ("AssetTypeId");

CREATE INDEX "IX_AssetTypeAttribute_AttributeId" ON "AssetTypeAttribute" ("AttributeId");

CREATE INDEX "IX_AssetTypeAttribute_ChoiceDefaultValueId" ON "AssetTypeAttribute" ("ChoiceDefaultValueId");

CREATE INDEX "IX_AssetTypeAttribute_DefaultFileId" ON "AssetTypeAttribute" ("DefaultFileId");

CREATE UNIQUE INDEX "IX_AssetTypeAttribute_SyncId" ON "AssetTypeAttribute" ("SyncId");

CREATE UNIQUE INDEX "IX_AssetTypeAttribute_Uuid" ON "AssetTypeAttribute" ("Uuid");

CREATE UNIQUE INDEX "IX_AssetTypeAttributeStateBehavior_AssociationId_StateId" ON "AssetTypeAttributeStateBehavior" ("AssociationId", "StateId");

CREATE INDEX "IX_AssetTypeAttributeStateBehavior_StateId" ON "AssetTypeAttributeStateBehavior" ("StateId");

CREATE UNIQUE INDEX "IX_AssetTypeAttributeStateBehavior_SyncId" ON "AssetTypeAttributeStateBehavior" ("SyncId");

CREATE INDEX "IX_AttributeChoice_AttributeId_Magnitude" ON "AttributeChoice" ("AttributeId", "Magnitude");

CREATE INDEX "IX_AttributeChoice_AttributeId_Value" ON "AttributeChoice" ("AttributeId", "Value");

CREATE UNIQUE INDEX "IX_AttributeChoice_SyncId" ON "AttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_AttributeChoice_Uuid" ON "AttributeChoice" ("Uuid");

CREATE INDEX "IX_AttributeChoiceFilter_FilterById" ON "AttributeChoiceFilter" ("FilterById");

CREATE INDEX "IX_AttributeChoiceFilter_FilteredId" ON "AttributeChoiceFilter" ("FilteredId");

CREATE UNIQUE INDEX "IX_AttributeChoiceFilter_SyncId" ON "AttributeChoiceFilter" ("SyncId");

CREATE INDEX "IX_AttributeGroup_DTYPE" ON "AttributeGroup" ("DTYPE");

CREATE UNIQUE INDEX "IX_AttributeGroup_SyncId" ON "AttributeGroup" ("SyncId");

CREATE UNIQUE INDEX "IX_AttributeGroup_Uuid" ON "AttributeGroup" ("Uuid");

CREATE UNIQUE INDEX "IX_AuthenticationProvider_Name" ON "AuthenticationProvider" ("Name");

CREATE UNIQUE INDEX "IX_AuthenticationProvider_SyncId" ON "AuthenticationProvider" ("SyncId");

CREATE UNIQUE INDEX "IX_AuthenticationProviderProperty_ProviderId_Name" ON "AuthenticationProviderProperty" ("ProviderId", "Name");

CREATE UNIQUE INDEX "IX_AuthenticationProviderProperty_SyncId" ON "AuthenticationProviderProperty" ("SyncId");

CREATE UNIQUE INDEX "IX_AutoProcessor_ContractId_Rank" ON "AutoProcessor" ("ContractId", "Rank");

CREATE INDEX "IX_AutoProcessor_CreatedById" ON "AutoProcessor" ("CreatedById");

CREATE UNIQUE INDEX "IX_AutoProcessor_SyncId" ON "AutoProcessor" ("SyncId");

CREATE INDEX "IX_AutoProcessor_UpdatedById" ON "AutoProcessor" ("UpdatedById");

CREATE UNIQUE INDEX "IX_BenchmarkTime_SrId_Type" ON "BenchmarkTime" ("SrId", "Type");

CREATE UNIQUE INDEX "IX_BenchmarkTime_SyncId" ON "BenchmarkTime" ("SyncId");

CREATE UNIQUE INDEX "IX_BenchmarkTime_Uuid" ON "BenchmarkTime" ("Uuid");

CREATE UNIQUE INDEX "IX_BenchmarkTimeMetric_SyncId" ON "BenchmarkTimeMetric" ("SyncId");

CREATE UNIQUE INDEX "IX_BenchmarkTimeMetric_Type" ON "BenchmarkTimeMetric" ("Type");

CREATE INDEX "IX_BillableLabor_CategoryId" ON "BillableLabor" ("CategoryId");

CREATE UNIQUE INDEX "IX_BillableLabor_SyncId" ON "BillableLabor" ("SyncId");

CREATE INDEX "IX_BillableLabor_UpdateId" ON "BillableLabor" ("UpdateId");

CREATE UNIQUE INDEX "IX_BillableLabor_Uuid" ON "BillableLabor" ("Uuid");

CREATE INDEX "IX_BillOfMaterial_CreatedById" ON "BillOfMaterial" ("CreatedById");

CREATE UNIQUE INDEX "IX_BillOfMaterial_SrId" ON "BillOfMaterial" ("SrId");

CREATE UNIQUE INDEX "IX_BillOfMaterial_SyncId" ON "BillOfMaterial" ("SyncId");

CREATE INDEX "IX_BillOfMaterial_UpdatedById" ON "BillOfMaterial" ("UpdatedById");

CREATE INDEX "IX_BillOfMaterialItem_BillOfMaterialId" ON "BillOfMaterialItem" ("BillOfMaterialId");

CREATE INDEX "IX_BillOfMaterialItem_ManufacturerId" ON "BillOfMaterialItem" ("ManufacturerId");

CREATE INDEX "IX_BillOfMaterialItem_ModelId" ON "BillOfMaterialItem" ("ModelId");

CREATE UNIQUE INDEX "IX_BillOfMaterialItem_SyncId" ON "BillOfMaterialItem" ("SyncId");

CREATE UNIQUE INDEX "IX_BillOfMaterialItem_Uuid" ON "BillOfMaterialItem" ("Uuid");

CREATE INDEX "IX_Budget_ContractId" ON "Budget" ("ContractId");

CREATE INDEX "IX_Budget_CreatedById" ON "Budget" ("CreatedById");

CREATE INDEX "IX_Budget_DeviceId" ON "Budget" ("DeviceId");

CREATE UNIQUE INDEX "IX_Budget_SyncId" ON "Budget" ("SyncId");

CREATE INDEX "IX_Budget_UpdatedById" ON "Budget" ("UpdatedById");

CREATE UNIQUE INDEX "IX_Budget_Uuid" ON "Budget" ("Uuid");

CREATE INDEX "IX_BudgetCategory_CreatedById" ON "BudgetCategory" ("CreatedById");

CREATE UNIQUE INDEX "IX_BudgetCategory_Name" ON "BudgetCategory" ("Name");

CREATE UNIQUE INDEX "IX_BudgetCategory_SyncId" ON "BudgetCategory" ("SyncId");

CREATE INDEX "IX_BudgetCategory_UpdatedById" ON "BudgetCategory" ("UpdatedById");

CREATE UNIQUE INDEX "IX_BudgetCategory_Uuid" ON "BudgetCategory" ("Uuid");

CREATE INDEX "IX_BudgetItem_AssetModelId" ON "BudgetItem" ("AssetModelId");

CREATE INDEX "IX_BudgetItem_AssetTypeId" ON "BudgetItem" ("AssetTypeId");

CREATE INDEX "IX_BudgetItem_BudgetCategoryId" ON "BudgetItem" ("BudgetCategoryId");

CREATE INDEX "IX_BudgetItem_BudgetId" ON "BudgetItem" ("BudgetId");

CREATE INDEX "IX_BudgetItem_CreatedById" ON "BudgetItem" ("CreatedById");

CREATE INDEX "IX_BudgetItem_DeviceId" ON "BudgetItem" ("DeviceId");

CREATE UNIQUE INDEX "IX_BudgetItem_SyncId" ON "BudgetItem" ("SyncId");

CREATE INDEX "IX_BudgetItem_UpdatedById" ON "BudgetItem" ("UpdatedById");

CREATE UNIQUE INDEX "IX_BudgetItem_Uuid" ON "BudgetItem" ("Uuid");

CREATE UNIQUE INDEX "IX_ChoiceSet_DTYPE_Name" ON "ChoiceSet" ("DTYPE", "Name");

CREATE UNIQUE INDEX "IX_ChoiceSet_SyncId" ON "ChoiceSet" ("SyncId");

CREATE UNIQUE INDEX "IX_ChoiceSet_Uuid" ON "ChoiceSet" ("Uuid");

CREATE INDEX "IX_ChoiceSetValue_ChoiceSetId_Magnitude" ON "ChoiceSetValue" ("ChoiceSetId", "Magnitude");

CREATE INDEX "IX_ChoiceSetValue_ChoiceSetId_Value" ON "ChoiceSetValue" ("ChoiceSetId", "Value");

CREATE UNIQUE INDEX "IX_ChoiceSetValue_SyncId" ON "ChoiceSetValue" ("SyncId");

CREATE UNIQUE INDEX "IX_ChoiceSetValue_Uuid" ON "ChoiceSetValue" ("Uuid");

CREATE INDEX "IX_ContactVerification_PersonId" ON "ContactVerification" ("PersonId");

CREATE INDEX "IX_ContactVerification_PocId" ON "ContactVerification" ("PocId");

CREATE UNIQUE INDEX "IX_ContactVerification_SyncId" ON "ContactVerification" ("SyncId");

CREATE UNIQUE INDEX "IX_ContactVerification_Uuid" ON "ContactVerification" ("Uuid");

CREATE INDEX "IX_Contract_CalendarId" ON "Contract" ("CalendarId");

CREATE INDEX "IX_Contract_ContractingAgentId" ON "Contract" ("ContractingAgentId");

CREATE INDEX "IX_Contract_ContractorId" ON "Contract" ("ContractorId");

CREATE INDEX "IX_Contract_CreatedById" ON "Contract" ("CreatedById");

CREATE INDEX "IX_Contract_CustomerId" ON "Contract" ("CustomerId");

CREATE INDEX "IX_Contract_DefaultCategoryId" ON "Contract" ("DefaultCategoryId");

CREATE INDEX "IX_Contract_DefaultJobNumberId" ON "Contract" ("DefaultJobNumberId");

CREATE INDEX "IX_Contract_InvoiceStateMachineId" ON "Contract" ("InvoiceStateMachineId");

CREATE INDEX "IX_Contract_ManagerId" ON "Contract" ("ManagerId");

CREATE UNIQUE INDEX "IX_Contract_Name" ON "Contract" ("Name");

CREATE UNIQUE INDEX "IX_Contract_Number" ON "Contract" ("Number");

CREATE UNIQUE INDEX "IX_Contract_SyncId" ON "Contract" ("SyncId");

CREATE INDEX "IX_Contract_UpdatedById" ON "Contract" ("UpdatedById");

CREATE UNIQUE INDEX "IX_Contract_Uuid" ON "Contract" ("Uuid");

CREATE UNIQUE INDEX "IX_ContractDefaultAssignee_ContractId_UserId" ON "ContractDefaultAssignee" ("ContractId", "UserId");

CREATE UNIQUE INDEX "IX_ContractDefaultAssignee_SyncId" ON "ContractDefaultAssignee" ("SyncId");

CREATE INDEX "IX_ContractDefaultAssignee_UserId" ON "ContractDefaultAssignee" ("UserId");

CREATE INDEX "IX_ContractFormTemplate_ContractId" ON "ContractFormTemplate" ("ContractId");

CREATE INDEX "IX_ContractFormTemplate_FileMetaDataId" ON "ContractFormTemplate" ("FileMetaDataId");

CREATE UNIQUE INDEX "IX_ContractFormTemplate_SyncId" ON "ContractFormTemplate" ("SyncId");

CREATE INDEX "IX_ContractJobNumber_ContractId" ON "ContractJobNumber" ("ContractId");

CREATE INDEX "IX_ContractJobNumber_JobNumberId" ON "ContractJobNumber" ("JobNumberId");

CREATE UNIQUE INDEX "IX_ContractJobNumber_SyncId" ON "ContractJobNumber" ("SyncId");

CREATE UNIQUE INDEX "IX_ContractLocation_ContractId_LocationId" ON "ContractLocation" ("ContractId", "LocationId");

CREATE INDEX "IX_ContractLocation_DefaultJobNumberId" ON "ContractLocation" ("DefaultJobNumberId");

CREATE INDEX "IX_ContractLocation_LocationId" ON "ContractLocation" ("LocationId");

CREATE UNIQUE INDEX "IX_ContractLocation_SyncId" ON "ContractLocation" ("SyncId");

CREATE UNIQUE INDEX "IX_ContractPrintoutTemplate_ContractId_Entity_FileMetaDataId_Name" ON "ContractPrintoutTemplate" ("ContractId", "Entity", "FileMetaDataId", "Name");

CREATE INDEX "IX_ContractPrintoutTemplate_FileMetaDataId" ON "ContractPrintoutTemplate" ("FileMetaDataId");

CREATE UNIQUE INDEX "IX_ContractPrintoutTemplate_SyncId" ON "ContractPrintoutTemplate" ("SyncId");

CREATE UNIQUE INDEX "IX_ContractSRTemplate_ContractId" ON "ContractSRTemplate" ("ContractId");

CREATE UNIQUE INDEX "IX_ContractSRTemplate_SyncId" ON "ContractSRTemplate" ("SyncId");

CREATE INDEX "IX_ContractTemplateJob_CancelRequestedById" ON "ContractTemplateJob" ("CancelRequestedById");

CREATE INDEX "IX_ContractTemplateJob_CreatedById" ON "ContractTemplateJob" ("CreatedById");

CREATE UNIQUE INDEX "IX_ContractTemplateJob_SyncId" ON "ContractTemplateJob" ("SyncId");

CREATE UNIQUE INDEX "IX_ContractTemplateLink_ContractId_Section" ON "ContractTemplateLink" ("ContractId", "Section");

CREATE UNIQUE INDEX "IX_ContractTemplateLink_SyncId" ON "ContractTemplateLink" ("SyncId");

CREATE INDEX "IX_ContractTemplateLink_TemplateId" ON "ContractTemplateLink" ("TemplateId");

CREATE UNIQUE INDEX "IX_ContractWorkForm_ContractId_WorkFormId" ON "ContractWorkForm" ("ContractId", "WorkFormId");

CREATE UNIQUE INDEX "IX_ContractWorkForm_SyncId" ON "ContractWorkForm" ("SyncId");

CREATE INDEX "IX_ContractWorkForm_WorkFormId" ON "ContractWorkForm" ("WorkFormId");

CREATE UNIQUE INDEX "IX_CrashLog_SyncId" ON "CrashLog" ("SyncId");

CREATE INDEX "IX_DefaultLeadTimeProfile_CreatedById" ON "DefaultLeadTimeProfile" ("CreatedById");

CREATE UNIQUE INDEX "IX_DefaultLeadTimeProfile_SyncId" ON "DefaultLeadTimeProfile" ("SyncId");

CREATE INDEX "IX_DefaultLeadTimeProfile_UpdatedById" ON "DefaultLeadTimeProfile" ("UpdatedById");

CREATE INDEX "IX_DefaultLeadTimeProfileRule_FromStateId" ON "DefaultLeadTimeProfileRule" ("FromStateId");

CREATE INDEX "IX_DefaultLeadTimeProfileRule_LeadTimeProfileId" ON "DefaultLeadTimeProfileRule" ("LeadTimeProfileId");

CREATE UNIQUE INDEX "IX_DefaultLeadTimeProfileRule_SyncId" ON "DefaultLeadTimeProfileRule" ("SyncId");

CREATE INDEX "IX_DefaultLeadTimeProfileRule_ToStateId" ON "DefaultLeadTimeProfileRule" ("ToStateId");

CREATE INDEX "IX_DefaultLeadTimeProfileRuleDeviceType_DeviceTypeId" ON "DefaultLeadTimeProfileRuleDeviceType" ("DeviceTypeId");

CREATE INDEX "IX_DefaultLeadTimeProfileRuleDeviceType_LeadTimeProfileRuleId" ON "DefaultLeadTimeProfileRuleDeviceType" ("LeadTimeProfileRuleId");

CREATE UNIQUE INDEX "IX_DefaultLeadTimeProfileRuleDeviceType_SyncId" ON "DefaultLeadTimeProfileRuleDeviceType" ("SyncId");

CREATE INDEX "IX_DeletedSR_ContractId" ON "DeletedSR" ("ContractId");

CREATE INDEX "IX_DeletedSR_DeletedById" ON "DeletedSR" ("DeletedById");

CREATE UNIQUE INDEX "IX_DeletedSR_SyncId" ON "DeletedSR" ("SyncId");

CREATE UNIQUE INDEX "IX_DeletedSR_Uuid" ON "DeletedSR" ("Uuid");

CREATE INDEX "IX_DeletedTask_ContractId" ON "DeletedTask" ("ContractId");

CREATE INDEX "IX_DeletedTask_DeletedById" ON "DeletedTask" ("DeletedById");

CREATE INDEX "IX_DeletedTask_DeviceId" ON "DeletedTask" ("DeviceId");

CREATE INDEX "IX_DeletedTask_FormId" ON "DeletedTask" ("FormId");

CREATE INDEX "IX_DeletedTask_PmRuleId" ON "DeletedTask" ("PmRuleId");

CREATE INDEX "IX_DeletedTask_SrTaskRuleId" ON "DeletedTask" ("SrTaskRuleId");

CREATE UNIQUE INDEX "IX_DeletedTask_SyncId" ON "DeletedTask" ("SyncId");

CREATE INDEX "IX_DeletedTask_TaskTemplateId" ON "DeletedTask" ("TaskTemplateId");

CREATE UNIQUE INDEX "IX_DeletedTask_Uuid" ON "DeletedTask" ("Uuid");

CREATE INDEX "IX_DeploymentHistory_AssetId" ON "DeploymentHistory" ("AssetId");

CREATE INDEX "IX_DeploymentHistory_DeviceId" ON "DeploymentHistory" ("DeviceId");

CREATE INDEX "IX_DeploymentHistory_InstallData_SrId" ON "DeploymentHistory" ("InstallData_SrId");

CREATE INDEX "IX_DeploymentHistory_InstallData_WtId" ON "DeploymentHistory" ("InstallData_WtId");

CREATE UNIQUE INDEX "IX_DeploymentHistory_SyncId" ON "DeploymentHistory" ("SyncId");

CREATE INDEX "IX_DeploymentHistory_UninstallData_SrId" ON "DeploymentHistory" ("UninstallData_SrId");

CREATE INDEX "IX_DeploymentHistory_UninstallData_WtId" ON "DeploymentHistory" ("UninstallData_WtId");

CREATE INDEX "IX_DesignConnectorElementRule_ProfileId" ON "DesignConnectorElementRule" ("ProfileId");

CREATE UNIQUE INDEX "IX_DesignConnectorElementRule_SyncId" ON "DesignConnectorElementRule" ("SyncId");

CREATE INDEX "IX_DesignConnectorElementRule_TypeId" ON "DesignConnectorElementRule" ("TypeId");

CREATE INDEX "IX_DesignConnectorProfile_CreatedById" ON "DesignConnectorProfile" ("CreatedById");

CREATE UNIQUE INDEX "IX_DesignConnectorProfile_SyncId" ON "DesignConnectorProfile" ("SyncId");

CREATE INDEX "IX_DesignConnectorProfile_UpdatedById" ON "DesignConnectorProfile" ("UpdatedById");

CREATE UNIQUE INDEX "IX_DesignConnectorProfile_Uuid" ON "DesignConnectorProfile" ("Uuid");

CREATE INDEX "IX_Device_AssetId" ON "Device" ("AssetId");

CREATE INDEX "IX_Device_CreatedById" ON "Device" ("CreatedById");

CREATE INDEX "IX_Device_DisplayName" ON "Device" ("DisplayName");

CREATE UNIQUE INDEX "IX_Device_LastStateUpdateId" ON "Device" ("LastStateUpdateId");

CREATE UNIQUE INDEX "IX_Device_LastUpdateId" ON "Device" ("LastUpdateId");

CREATE INDEX "IX_Device_LeadTimeProfileContractId" ON "Device" ("LeadTimeProfileContractId");

CREATE INDEX "IX_Device_LeadTimeProfileId" ON "Device" ("LeadTimeProfileId");

CREATE INDEX "IX_Device_LocationId" ON "Device" ("LocationId");

CREATE INDEX "IX_Device_MarkedForPurge" ON "Device" ("MarkedForPurge");

CREATE UNIQUE INDEX "IX_Device_MaterializedPath_Path" ON "Device" ("MaterializedPath_Path");

CREATE INDEX "IX_Device_Name" ON "Device" ("Name");

CREATE INDEX "IX_Device_ParentId" ON "Device" ("ParentId");

CREATE INDEX "IX_Device_StateId" ON "Device" ("StateId");

CREATE UNIQUE INDEX "IX_Device_SyncId" ON "Device" ("SyncId");

CREATE INDEX "IX_Device_Tag" ON "Device" ("Tag");

CREATE INDEX "IX_Device_TemplateId" ON "Device" ("TemplateId");

CREATE INDEX "IX_Device_TypeId" ON "Device" ("TypeId");

CREATE INDEX "IX_Device_UpdatedById" ON "Device" ("UpdatedById");

CREATE UNIQUE INDEX "IX_Device_Uuid" ON "Device" ("Uuid");

CREATE INDEX "IX_DeviceAssetComplianceJob_CancelRequestedById" ON "DeviceAssetComplianceJob" ("CancelRequestedById");

CREATE INDEX "IX_DeviceAssetComplianceJob_CreatedById" ON "DeviceAssetComplianceJob" ("CreatedById");

CREATE INDEX "IX_DeviceAssetComplianceJob_DeviceId" ON "DeviceAssetComplianceJob" ("DeviceId");

CREATE UNIQUE INDEX "IX_DeviceAssetComplianceJob_SyncId" ON "DeviceAssetComplianceJob" ("SyncId");

CREATE INDEX "IX_DeviceAttributeChoice_AttributeId_ValueId" ON "DeviceAttributeChoice" ("AttributeId", "ValueId");

CREATE INDEX "IX_DeviceAttributeChoice_DeviceId" ON "DeviceAttributeChoice" ("DeviceId");

CREATE UNIQUE INDEX "IX_DeviceAttributeChoice_SyncId" ON "DeviceAttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceAttributeChoice_Uuid" ON "DeviceAttributeChoice" ("Uuid");

CREATE INDEX "IX_DeviceAttributeChoice_ValueId" ON "DeviceAttributeChoice" ("ValueId");

CREATE INDEX "IX_DeviceAttributeConditionChoice_AttributeId" ON "DeviceAttributeConditionChoice" ("AttributeId");

CREATE INDEX "IX_DeviceAttributeConditionChoice_ChoiceId" ON "DeviceAttributeConditionChoice" ("ChoiceId");

CREATE UNIQUE INDEX "IX_DeviceAttributeContract_AttributeId_ContractId" ON "DeviceAttributeContract" ("AttributeId", "ContractId");

CREATE INDEX "IX_DeviceAttributeContract_ContractId" ON "DeviceAttributeContract" ("ContractId");

CREATE UNIQUE INDEX "IX_DeviceAttributeContract_SyncId" ON "DeviceAttributeContract" ("SyncId");

CREATE INDEX "IX_DeviceAttributeDatetime_AttributeId_Value" ON "DeviceAttributeDatetime" ("AttributeId", "Value");

CREATE INDEX "IX_DeviceAttributeDatetime_DeviceId" ON "DeviceAttributeDatetime" ("DeviceId");

CREATE UNIQUE INDEX "IX_DeviceAttributeDatetime_SyncId" ON "DeviceAttributeDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceAttributeDatetime_Uuid" ON "DeviceAttributeDatetime" ("Uuid");

CREATE INDEX "IX_DeviceAttributeDouble_AttributeId_Value" ON "DeviceAttributeDouble" ("AttributeId", "Value");

CREATE INDEX "IX_DeviceAttributeDouble_DeviceId" ON "DeviceAttributeDouble" ("DeviceId");

CREATE UNIQUE INDEX "IX_DeviceAttributeDouble_SyncId" ON "DeviceAttributeDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceAttributeDouble_Uuid" ON "DeviceAttributeDouble" ("Uuid");

CREATE INDEX "IX_DeviceAttributeLocationChoice_AttributeId" ON "DeviceAttributeLocationChoice" ("AttributeId");

CREATE INDEX "IX_DeviceAttributeLocationChoice_ChoiceId" ON "DeviceAttributeLocationChoice" ("ChoiceId");

CREATE INDEX "IX_DeviceAttributeLocationType_AttributeId" ON "DeviceAttributeLocationType" ("AttributeId");

CREATE INDEX "IX_DeviceAttributeLocationType_LocationTypeId" ON "DeviceAttributeLocationType" ("LocationTypeId");

CREATE INDEX "IX_DeviceAttributeLong_AttributeId_Value" ON "DeviceAttributeLong" ("AttributeId", "Value");

CREATE INDEX "IX_DeviceAttributeLong_DeviceId" ON "DeviceAttributeLong" ("DeviceId");

CREATE UNIQUE INDEX "IX_DeviceAttributeLong_SyncId" ON "DeviceAttributeLong" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceAttributeLong_Uuid" ON "DeviceAttributeLong" ("Uuid");

CREATE INDEX "IX_DeviceAttributeString_AttributeId" ON "DeviceAttributeString" ("AttributeId");

CREATE INDEX "IX_DeviceAttributeString_DeviceId" ON "DeviceAttributeString" ("DeviceId");

CREATE UNIQUE INDEX "IX_DeviceAttributeString_SyncId" ON "DeviceAttributeString" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceAttributeString_Uuid" ON "DeviceAttributeString" ("Uuid");

CREATE INDEX "IX_DeviceBorderColor_DeviceId" ON "DeviceBorderColor" ("DeviceId");

CREATE UNIQUE INDEX "IX_DeviceBorderColor_SyncId" ON "DeviceBorderColor" ("SyncId");

CREATE INDEX "IX_DeviceBulkTransitionJob_CancelRequestedById" ON "DeviceBulkTransitionJob" ("CancelRequestedById");

CREATE INDEX "IX_DeviceBulkTransitionJob_CreatedById" ON "DeviceBulkTransitionJob" ("CreatedById");

CREATE UNIQUE INDEX "IX_DeviceBulkTransitionJob_SyncId" ON "DeviceBulkTransitionJob" ("SyncId");

CREATE INDEX "IX_DeviceBulkTransitionJob_TargetStateId" ON "DeviceBulkTransitionJob" ("TargetStateId");

CREATE INDEX "IX_DeviceComplianceJob_CancelRequestedById" ON "DeviceComplianceJob" ("CancelRequestedById");

CREATE INDEX "IX_DeviceComplianceJob_CreatedById" ON "DeviceComplianceJob" ("CreatedById");

CREATE INDEX "IX_DeviceComplianceJob_DeviceId" ON "DeviceComplianceJob" ("DeviceId");

CREATE UNIQUE INDEX "IX_DeviceComplianceJob_SyncId" ON "DeviceComplianceJob" ("SyncId");

CREATE INDEX "IX_DeviceCompositionCompliance_DeviceId" ON "DeviceCompositionCompliance" ("DeviceId");

CREATE INDEX "IX_DeviceConnection_ConnectionId" ON "DeviceConnection" ("ConnectionId");

CREATE UNIQUE INDEX "IX_DeviceConnection_DeviceId_ConnectionId" ON "DeviceConnection" ("DeviceId", "ConnectionId");

CREATE UNIQUE INDEX "IX_DeviceConnection_SyncId" ON "DeviceConnection" ("SyncId");

CREATE INDEX "IX_DeviceContract_ContractId" ON "DeviceContract" ("ContractId");

CREATE UNIQUE INDEX "IX_DeviceContract_DeviceId_ContractId" ON "DeviceContract" ("DeviceId", "ContractId");

CREATE UNIQUE INDEX "IX_DeviceContract_SyncId" ON "DeviceContract" ("SyncId");

CREATE INDEX "IX_DeviceHistory_AssetId" ON "DeviceHistory" ("AssetId");

CREATE INDEX "IX_DeviceHistory_CreatedById" ON "DeviceHistory" ("CreatedById");

CREATE INDEX "IX_DeviceHistory_DeviceId" ON "DeviceHistory" ("DeviceId");

CREATE INDEX "IX_DeviceHistory_Journal_UserId" ON "DeviceHistory" ("Journal_UserId");

CREATE UNIQUE INDEX "IX_DeviceHistory_LastStateUpdateId" ON "DeviceHistory" ("LastStateUpdateId");

CREATE UNIQUE INDEX "IX_DeviceHistory_LastUpdateId" ON "DeviceHistory" ("LastUpdateId");

CREATE INDEX "IX_DeviceHistory_LeadTimeProfileContractId" ON "DeviceHistory" ("LeadTimeProfileContractId");

CREATE INDEX "IX_DeviceHistory_LeadTimeProfileId" ON "DeviceHistory" ("LeadTimeProfileId");

CREATE INDEX "IX_DeviceHistory_LocationId" ON "DeviceHistory" ("LocationId");

CREATE INDEX "IX_DeviceHistory_MaterializedPath_Path" ON "DeviceHistory" ("MaterializedPath_Path");

CREATE INDEX "IX_DeviceHistory_ParentId" ON "DeviceHistory" ("ParentId");

CREATE INDEX "IX_DeviceHistory_PreviousId" ON "DeviceHistory" ("PreviousId");

CREATE INDEX "IX_DeviceHistory_StateId" ON "DeviceHistory" ("StateId");

CREATE UNIQUE INDEX "IX_DeviceHistory_SyncId" ON "DeviceHistory" ("SyncId");

CREATE INDEX "IX_DeviceHistory_TemplateId" ON "DeviceHistory" ("TemplateId");

CREATE INDEX "IX_DeviceHistory_TypeId" ON "DeviceHistory" ("TypeId");

CREATE INDEX "IX_DeviceHistory_UpdatedById" ON "DeviceHistory" ("UpdatedById");

CREATE INDEX "IX_DeviceHistoryChoice_AttributeId_ValueId" ON "DeviceHistoryChoice" ("AttributeId", "ValueId");

CREATE INDEX "IX_DeviceHistoryChoice_HistoryId" ON "DeviceHistoryChoice" ("HistoryId");

CREATE UNIQUE INDEX "IX_DeviceHistoryChoice_SyncId" ON "DeviceHistoryChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceHistoryChoice_Uuid" ON "DeviceHistoryChoice" ("Uuid");

CREATE INDEX "IX_DeviceHistoryChoice_ValueId" ON "DeviceHistoryChoice" ("ValueId");

CREATE INDEX "IX_DeviceHistoryDatetime_AttributeId_Value" ON "DeviceHistoryDatetime" ("AttributeId", "Value");

CREATE INDEX "IX_DeviceHistoryDatetime_HistoryId" ON "DeviceHistoryDatetime" ("HistoryId");

CREATE UNIQUE INDEX "IX_DeviceHistoryDatetime_SyncId" ON "DeviceHistoryDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceHistoryDatetime_Uuid" ON "DeviceHistoryDatetime" ("Uuid");

CREATE INDEX "IX_DeviceHistoryDouble_AttributeId_Value" ON "DeviceHistoryDouble" ("AttributeId", "Value");

CREATE INDEX "IX_DeviceHistoryDouble_HistoryId" ON "DeviceHistoryDouble" ("HistoryId");

CREATE UNIQUE INDEX "IX_DeviceHistoryDouble_SyncId" ON "DeviceHistoryDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceHistoryDouble_Uuid" ON "DeviceHistoryDouble" ("Uuid");

CREATE INDEX "IX_DeviceHistoryLong_AttributeId_Value" ON "DeviceHistoryLong" ("AttributeId", "Value");

CREATE INDEX "IX_DeviceHistoryLong_HistoryId" ON "DeviceHistoryLong" ("HistoryId");

CREATE UNIQUE INDEX "IX_DeviceHistoryLong_SyncId" ON "DeviceHistoryLong" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceHistoryLong_Uuid" ON "DeviceHistoryLong" ("Uuid");

CREATE INDEX "IX_DeviceHistoryString_AttributeId" ON "DeviceHistoryString" ("AttributeId");

CREATE INDEX "IX_DeviceHistoryString_HistoryId" ON "DeviceHistoryString" ("HistoryId");

CREATE UNIQUE INDEX "IX_DeviceHistoryString_SyncId" ON "DeviceHistoryString" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceHistoryString_Uuid" ON "DeviceHistoryString" ("Uuid");

CREATE INDEX "IX_DeviceIncompliance_DeviceId" ON "DeviceIncompliance" ("DeviceId");

CREATE INDEX "IX_DeviceIncompliance_DTYPE" ON "DeviceIncompliance" ("DTYPE");

CREATE UNIQUE INDEX "IX_DeviceIncompliance_SyncId" ON "DeviceIncompliance" ("SyncId");

CREATE INDEX "IX_DeviceInheritedEavJob_CancelRequestedById" ON "DeviceInheritedEavJob" ("CancelRequestedById");

CREATE INDEX "IX_DeviceInheritedEavJob_CreatedById" ON "DeviceInheritedEavJob" ("CreatedById");

CREATE INDEX "IX_DeviceInheritedEavJob_DeviceId" ON "DeviceInheritedEavJob" ("DeviceId");

CREATE UNIQUE INDEX "IX_DeviceInheritedEavJob_SyncId" ON "DeviceInheritedEavJob" ("SyncId");

CREATE INDEX "IX_DeviceIssue_AssetId" ON "DeviceIssue" ("AssetId");

CREATE INDEX "IX_DeviceIssue_CauseId" ON "DeviceIssue" ("CauseId");

CREATE INDEX "IX_DeviceIssue_DeviceId" ON "DeviceIssue" ("DeviceId");

CREATE INDEX "IX_DeviceIssue_LocationId" ON "DeviceIssue" ("LocationId");

CREATE INDEX "IX_DeviceIssue_ResolutionId" ON "DeviceIssue" ("ResolutionId");

CREATE INDEX "IX_DeviceIssue_ResolveBeforeId" ON "DeviceIssue" ("ResolveBeforeId");

CREATE UNIQUE INDEX "IX_DeviceIssue_SrId_DeviceId" ON "DeviceIssue" ("SrId", "DeviceId");

CREATE UNIQUE INDEX "IX_DeviceIssue_SyncId" ON "DeviceIssue" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceIssue_Uuid" ON "DeviceIssue" ("Uuid");

CREATE INDEX "IX_DeviceLink_FromId" ON "DeviceLink" ("FromId");

CREATE INDEX "IX_DeviceLink_FromPointId" ON "DeviceLink" ("FromPointId");

CREATE INDEX "IX_DeviceLink_FromPortId" ON "DeviceLink" ("FromPortId");

CREATE INDEX "IX_DeviceLink_LastUpdateId" ON "DeviceLink" ("LastUpdateId");

CREATE INDEX "IX_DeviceLink_ProviderId" ON "DeviceLink" ("ProviderId");

CREATE UNIQUE INDEX "IX_DeviceLink_SyncId" ON "DeviceLink" ("SyncId");

CREATE INDEX "IX_DeviceLink_TemplateId" ON "DeviceLink" ("TemplateId");

CREATE INDEX "IX_DeviceLink_ToId" ON "DeviceLink" ("ToId");

CREATE INDEX "IX_DeviceLink_ToPointId" ON "DeviceLink" ("ToPointId");

CREATE INDEX "IX_DeviceLink_ToPortId" ON "DeviceLink" ("ToPortId");

CREATE INDEX "IX_DeviceLink_TypeId" ON "DeviceLink" ("TypeId");

CREATE UNIQUE INDEX "IX_DeviceLink_Uuid" ON "DeviceLink" ("Uuid");

CREATE INDEX "IX_DeviceLinkType_CreatedById" ON "DeviceLinkType" ("CreatedById");

CREATE UNIQUE INDEX "IX_DeviceLinkType_Name" ON "DeviceLinkType" ("Name");

CREATE UNIQUE INDEX "IX_DeviceLinkType_SyncId" ON "DeviceLinkType" ("SyncId");

CREATE INDEX "IX_DeviceLinkType_UpdatedById" ON "DeviceLinkType" ("UpdatedById");

CREATE UNIQUE INDEX "IX_DeviceLinkType_Uuid" ON "DeviceLinkType" ("Uuid");

CREATE UNIQUE INDEX "IX_DeviceLinkTypeDeviceType_DeviceTypeId" ON "DeviceLinkTypeDeviceType" ("DeviceTypeId");

CREATE INDEX "IX_DeviceLinkTypeDeviceType_LinkTypeId" ON "DeviceLinkTypeDeviceType" ("LinkTypeId");

CREATE UNIQUE INDEX "IX_DeviceLinkTypeDeviceType_Name" ON "DeviceLinkTypeDeviceType" ("Name");

CREATE INDEX "IX_DeviceLinkTypeDeviceType_PointTypeId" ON "DeviceLinkTypeDeviceType" ("PointTypeId");

CREATE UNIQUE INDEX "IX_DeviceLinkTypeDeviceType_SyncId" ON "DeviceLinkTypeDeviceType" ("SyncId");

CREATE INDEX "IX_DevicePlannedDateGeneratorJob_CancelRequestedById" ON "DevicePlannedDateGeneratorJob" ("CancelRequestedById");

CREATE INDEX "IX_DevicePlannedDateGeneratorJob_CreatedById" ON "DevicePlannedDateGeneratorJob" ("CreatedById");

CREATE UNIQUE INDEX "IX_DevicePlannedDateGeneratorJob_SyncId" ON "DevicePlannedDateGeneratorJob" ("SyncId");

CREATE INDEX "IX_DevicesAssetModelBoundValuesJob_AssetModelId" ON "DevicesAssetModelBoundValuesJob" ("AssetModelId");

CREATE INDEX "IX_DevicesAssetModelBoundValuesJob_CancelRequestedById" ON "DevicesAssetModelBoundValuesJob" ("CancelRequestedById");

CREATE INDEX "IX_DevicesAssetModelBoundValuesJob_CreatedById" ON "DevicesAssetModelBoundValuesJob" ("CreatedById");

CREATE UNIQUE INDEX "IX_DevicesAssetModelBoundValuesJob_SyncId" ON "DevicesAssetModelBoundValuesJob" ("SyncId");

CREATE INDEX "IX_DeviceStateDependency_ChildLifeCycleId" ON "DeviceStateDependency" ("ChildLifeCycleId");

CREATE INDEX "IX_DeviceStateDependency_ChildStateId" ON "DeviceStateDependency" ("ChildStateId");

CREATE UNIQUE INDEX "IX_DeviceStateDependency_ParentLifeCycleId_Type_StateId_ChildLifeCycleId_ChildStateId" ON "DeviceStateDependency" ("ParentLifeCycleId", "Type", "StateId", "ChildLifeCycleId", "ChildStateId");

CREATE INDEX "IX_DeviceStateDependency_StateId" ON "DeviceStateDependency" ("StateId");

CREATE UNIQUE INDEX "IX_DeviceStateDependency_SyncId" ON "DeviceStateDependency" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceStateDeviceStateMachineLink_LifeCycleId_StateId" ON "DeviceStateDeviceStateMachineLink" ("LifeCycleId", "StateId");

CREATE INDEX "IX_DeviceStateDeviceStateMachineLink_StateId" ON "DeviceStateDeviceStateMachineLink" ("StateId");

CREATE UNIQUE INDEX "IX_DeviceStateDeviceStateMachineLink_SyncId" ON "DeviceStateDeviceStateMachineLink" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceTaskSetTemplateDeviceType_DeviceTaskSetTemplateId_DeviceTypeId" ON "DeviceTaskSetTemplateDeviceType" ("DeviceTaskSetTemplateId", "DeviceTypeId");

CREATE INDEX "IX_DeviceTaskSetTemplateDeviceType_DeviceTypeId" ON "DeviceTaskSetTemplateDeviceType" ("DeviceTypeId");

CREATE UNIQUE INDEX "IX_DeviceTaskSetTemplateDeviceType_SyncId" ON "DeviceTaskSetTemplateDeviceType" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceTaskTemplateDeviceType_DeviceTaskTemplateId_DeviceTypeId" ON "DeviceTaskTemplateDeviceType" ("DeviceTaskTemplateId", "DeviceTypeId");

CREATE INDEX "IX_DeviceTaskTemplateDeviceType_DeviceTypeId" ON "DeviceTaskTemplateDeviceType" ("DeviceTypeId");

CREATE INDEX "IX_DeviceTaskTemplateDeviceType_FormId" ON "DeviceTaskTemplateDeviceType" ("FormId");

CREATE UNIQUE INDEX "IX_DeviceTaskTemplateDeviceType_SyncId" ON "DeviceTaskTemplateDeviceType" ("SyncId");

CREATE INDEX "IX_DeviceType_CreatedById" ON "DeviceType" ("CreatedById");

CREATE INDEX "IX_DeviceType_CurrentTemplateId" ON "DeviceType" ("CurrentTemplateId");

CREATE INDEX "IX_DeviceType_MachineId" ON "DeviceType" ("MachineId");

CREATE UNIQUE INDEX "IX_DeviceType_Name" ON "DeviceType" ("Name");

CREATE UNIQUE INDEX "IX_DeviceType_SyncId" ON "DeviceType" ("SyncId");

CREATE INDEX "IX_DeviceType_UpdatedById" ON "DeviceType" ("UpdatedById");

CREATE UNIQUE INDEX "IX_DeviceType_Uuid" ON "DeviceType" ("Uuid");

CREATE INDEX "IX_DeviceTypeAllowedConnection_LinkTypeId" ON "DeviceTypeAllowedConnection" ("LinkTypeId");

CREATE INDEX "IX_DeviceTypeAllowedConnection_MainTypeId" ON "DeviceTypeAllowedConnection" ("MainTypeId");

CREATE UNIQUE INDEX "IX_DeviceTypeAllowedConnection_MainTypeId_LinkTypeId" ON "DeviceTypeAllowedConnection" ("MainTypeId", "LinkTypeId");

CREATE UNIQUE INDEX "IX_DeviceTypeAllowedConnection_SyncId" ON "DeviceTypeAllowedConnection" ("SyncId");

CREATE INDEX "IX_DeviceTypeAttribute_AttributeId" ON "DeviceTypeAttribute" ("AttributeId");

CREATE INDEX "IX_DeviceTypeAttribute_ChoiceDefaultValueId" ON "DeviceTypeAttribute" ("ChoiceDefaultValueId");

CREATE INDEX "IX_DeviceTypeAttribute_DefaultFileId" ON "DeviceTypeAttribute" ("DefaultFileId");

CREATE UNIQUE INDEX "IX_DeviceTypeAttribute_DeviceTypeId_AttributeId" ON "DeviceTypeAttribute" ("DeviceTypeId", "AttributeId");

CREATE UNIQUE INDEX "IX_DeviceTypeAttribute_SyncId" ON "DeviceTypeAttribute" ("SyncId");

CREATE UNIQUE INDEX "IX_DeviceTypeAttribute_Uuid" ON "DeviceTypeAttribute" ("Uuid");

CREATE UNIQUE INDEX "IX_DeviceTypeAttributeStateBehavior_AssociationId_StateId" ON "DeviceTypeAttributeStateBehavior" ("AssociationId", "StateId");

CREATE INDEX "IX_DeviceTypeAttributeStateBehavior_StateId" ON "DeviceTypeAttributeStateBehavior" ("StateId");

CREATE UNIQUE INDEX "IX_DeviceTypeAttributeStateBehavior_SyncId" ON "DeviceTypeAttributeStateBehavior" ("SyncId");

CREATE INDEX "IX_DisposalConditionCode_CreatedById" ON "DisposalConditionCode" ("CreatedById");

CREATE UNIQUE INDEX "IX_DisposalConditionCode_Name_Compliance" ON "DisposalConditionCode" ("Name", "Compliance");

CREATE UNIQUE INDEX "IX_DisposalConditionCode_SyncId" ON "DisposalConditionCode" ("SyncId");

CREATE INDEX "IX_DisposalConditionCode_Title" ON "DisposalConditionCode" ("Title");

CREATE INDEX "IX_DisposalConditionCode_UpdatedById" ON "DisposalConditionCode" ("UpdatedById");

CREATE UNIQUE INDEX "IX_DownloadJob_SyncId" ON "DownloadJob" ("SyncId");

CREATE INDEX "IX_Drawing_CategoryId" ON "Drawing" ("CategoryId");

CREATE INDEX "IX_Drawing_CreatedById" ON "Drawing" ("CreatedById");

CREATE INDEX "IX_Drawing_DrawingSetId" ON "Drawing" ("DrawingSetId");

CREATE INDEX "IX_Drawing_FileMetaDataId" ON "Drawing" ("FileMetaDataId");

CREATE INDEX "IX_Drawing_FileName" ON "Drawing" ("FileName");

CREATE INDEX "IX_Drawing_LocationId" ON "Drawing" ("LocationId");

CREATE INDEX "IX_Drawing_Name" ON "Drawing" ("Name");

CREATE UNIQUE INDEX "IX_Drawing_SyncId" ON "Drawing" ("SyncId");

CREATE INDEX "IX_Drawing_UpdatedById" ON "Drawing" ("UpdatedById");

CREATE UNIQUE INDEX "IX_Drawing_Uuid" ON "Drawing" ("Uuid");

CREATE INDEX "IX_DrawingAssembly_DeviceId" ON "DrawingAssembly" ("DeviceId");

CREATE UNIQUE INDEX "IX_DrawingAssembly_DrawingId_DeviceId" ON "DrawingAssembly" ("DrawingId", "DeviceId");

CREATE UNIQUE INDEX "IX_DrawingAssembly_DrawingId_Name" ON "DrawingAssembly" ("DrawingId", "Name");

CREATE INDEX "IX_DrawingAssembly_Name" ON "DrawingAssembly" ("Name");

CREATE UNIQUE INDEX "IX_DrawingAssembly_SyncId" ON "DrawingAssembly" ("SyncId");

CREATE UNIQUE INDEX "IX_DrawingDeviceName_DrawingId_Name" ON "DrawingDeviceName" ("DrawingId", "Name");

CREATE INDEX "IX_DrawingDeviceName_Name" ON "DrawingDeviceName" ("Name");

CREATE UNIQUE INDEX "IX_DrawingDeviceName_SyncId" ON "DrawingDeviceName" ("SyncId");

CREATE INDEX "IX_DrawingPin_DrawingId" ON "DrawingPin" ("DrawingId");

CREATE UNIQUE INDEX "IX_DrawingPin_SyncId" ON "DrawingPin" ("SyncId");

CREATE INDEX "IX_DrawingSet_CreatedById" ON "DrawingSet" ("CreatedById");

CREATE INDEX "IX_DrawingSet_DesignConnectorId" ON "DrawingSet" ("DesignConnectorId");

CREATE INDEX "IX_DrawingSet_LocationId" ON "DrawingSet" ("LocationId");

CREATE UNIQUE INDEX "IX_DrawingSet_RootDeviceId_LocationId_Name" ON "DrawingSet" ("RootDeviceId", "LocationId", "Name");

CREATE UNIQUE INDEX "IX_DrawingSet_SyncId" ON "DrawingSet" ("SyncId");

CREATE INDEX "IX_DrawingSet_UpdatedById" ON "DrawingSet" ("UpdatedById");

CREATE INDEX "IX_DrawingSetContract_ContractId" ON "DrawingSetContract" ("ContractId");

CREATE UNIQUE INDEX "IX_DrawingSetContract_DrawingSetId_ContractId" ON "DrawingSetContract" ("DrawingSetId", "ContractId");

CREATE UNIQUE INDEX "IX_DrawingSetContract_SyncId" ON "DrawingSetContract" ("SyncId");

CREATE UNIQUE INDEX "IX_DrawingThumbnail_FileMetaDataId_ThumbnailForId" ON "DrawingThumbnail" ("FileMetaDataId", "ThumbnailForId");

CREATE UNIQUE INDEX "IX_DrawingThumbnail_SyncId" ON "DrawingThumbnail" ("SyncId");

CREATE UNIQUE INDEX "IX_DrawingThumbnail_ThumbnailForId_Width_Height" ON "DrawingThumbnail" ("ThumbnailForId", "Width", "Height");

CREATE INDEX "IX_EavAttribute_BoundToId" ON "EavAttribute" ("BoundToId");

CREATE INDEX "IX_EavAttribute_DTYPE" ON "EavAttribute" ("DTYPE");

CREATE INDEX "IX_EavAttribute_FilterById" ON "EavAttribute" ("FilterById");

CREATE INDEX "IX_EavAttribute_GroupId" ON "EavAttribute" ("GroupId");

CREATE INDEX "IX_EavAttribute_ReadPermissionId" ON "EavAttribute" ("ReadPermissionId");

CREATE UNIQUE INDEX "IX_EavAttribute_SyncId" ON "EavAttribute" ("SyncId");

CREATE INDEX "IX_EavAttribute_UpdatePermissionId" ON "EavAttribute" ("UpdatePermissionId");

CREATE UNIQUE INDEX "IX_EavAttribute_Uuid" ON "EavAttribute" ("Uuid");

CREATE INDEX "IX_EavFile_AssetHistoryId" ON "EavFile" ("AssetHistoryId");

CREATE INDEX "IX_EavFile_AssetId" ON "EavFile" ("AssetId");

CREATE INDEX "IX_EavFile_AssetModelId" ON "EavFile" ("AssetModelId");

CREATE INDEX "IX_EavFile_AttributeId" ON "EavFile" ("AttributeId");

CREATE INDEX "IX_EavFile_DeviceHistoryId" ON "EavFile" ("DeviceHistoryId");

CREATE INDEX "IX_EavFile_DeviceId" ON "EavFile" ("DeviceId");

CREATE INDEX "IX_EavFile_DTYPE" ON "EavFile" ("DTYPE");

CREATE INDEX "IX_EavFile_ElementId" ON "EavFile" ("ElementId");

CREATE INDEX "IX_EavFile_FormDataId" ON "EavFile" ("FormDataId");

CREATE INDEX "IX_EavFile_LocationId" ON "EavFile" ("LocationId");

CREATE INDEX "IX_EavFile_SrHistoryId_AttributeId" ON "EavFile" ("SrHistoryId", "AttributeId");

CREATE INDEX "IX_EavFile_SrId" ON "EavFile" ("SrId");

CREATE UNIQUE INDEX "IX_EavFile_SyncId" ON "EavFile" ("SyncId");

CREATE UNIQUE INDEX "IX_EavFile_Uuid" ON "EavFile" ("Uuid");

CREATE INDEX "IX_EavFile_ValueId" ON "EavFile" ("ValueId");

CREATE UNIQUE INDEX "IX_EavFileThumbnail_FileMetaDataId_ThumbnailForId" ON "EavFileThumbnail" ("FileMetaDataId", "ThumbnailForId");

CREATE UNIQUE INDEX "IX_EavFileThumbnail_SyncId" ON "EavFileThumbnail" ("SyncId");

CREATE UNIQUE INDEX "IX_EavFileThumbnail_ThumbnailForId_Width_Height" ON "EavFileThumbnail" ("ThumbnailForId", "Width", "Height");

CREATE INDEX "IX_EntityCategory_CreatedById" ON "EntityCategory" ("CreatedById");

CREATE INDEX "IX_EntityCategory_DTYPE" ON "EntityCategory" ("DTYPE");

CREATE INDEX "IX_EntityCategory_DTYPE_Id" ON "EntityCategory" ("DTYPE", "Id");

CREATE UNIQUE INDEX "IX_EntityCategory_DTYPE_Name" ON "EntityCategory" ("DTYPE", "Name");

CREATE INDEX "IX_EntityCategory_MachineId" ON "EntityCategory" ("MachineId");

CREATE INDEX "IX_EntityCategory_PermissionId" ON "EntityCategory" ("PermissionId");

CREATE UNIQUE INDEX "IX_EntityCategory_SyncId" ON "EntityCategory" ("SyncId");

CREATE INDEX "IX_EntityCategory_UpdatedById" ON "EntityCategory" ("UpdatedById");

CREATE INDEX "IX_EntityState_DTYPE" ON "EntityState" ("DTYPE");

CREATE INDEX "IX_EntityState_DTYPE_Id" ON "EntityState" ("DTYPE", "Id");

CREATE UNIQUE INDEX "IX_EntityState_SyncId" ON "EntityState" ("SyncId");

CREATE INDEX "IX_EntityStateMachine_CreatedById" ON "EntityStateMachine" ("CreatedById");

CREATE INDEX "IX_EntityStateMachine_DefaultInitialStateId" ON "EntityStateMachine" ("DefaultInitialStateId");

CREATE INDEX "IX_EntityStateMachine_DTYPE" ON "EntityStateMachine" ("DTYPE");

CREATE UNIQUE INDEX "IX_EntityStateMachine_SyncId" ON "EntityStateMachine" ("SyncId");

CREATE INDEX "IX_EntityStateMachine_UpdatedById" ON "EntityStateMachine" ("UpdatedById");

CREATE INDEX "IX_EntityUpdate_AssetId" ON "EntityUpdate" ("AssetId");

CREATE INDEX "IX_EntityUpdate_AssetUpdate_HistoryId" ON "EntityUpdate" ("AssetUpdate_HistoryId");

CREATE INDEX "IX_EntityUpdate_AutoProcessorId" ON "EntityUpdate" ("AutoProcessorId");

CREATE INDEX "IX_EntityUpdate_CreatedById" ON "EntityUpdate" ("CreatedById");

CREATE INDEX "IX_EntityUpdate_DeviceId" ON "EntityUpdate" ("DeviceId");

CREATE INDEX "IX_EntityUpdate_DeviceIssueId" ON "EntityUpdate" ("DeviceIssueId");

CREATE INDEX "IX_EntityUpdate_DeviceLinkId" ON "EntityUpdate" ("DeviceLinkId");

CREATE INDEX "IX_EntityUpdate_DeviceTaskUpdate_HistoryId" ON "EntityUpdate" ("DeviceTaskUpdate_HistoryId");

CREATE INDEX "IX_EntityUpdate_DeviceUpdate_HistoryId" ON "EntityUpdate" ("DeviceUpdate_HistoryId");

CREATE INDEX "IX_EntityUpdate_DTYPE" ON "EntityUpdate" ("DTYPE");

CREATE INDEX "IX_EntityUpdate_FormDataId" ON "EntityUpdate" ("FormDataId");

CREATE INDEX "IX_EntityUpdate_GroupId" ON "EntityUpdate" ("GroupId");

CREATE INDEX "IX_EntityUpdate_HighlightedById" ON "EntityUpdate" ("HighlightedById");

CREATE INDEX "IX_EntityUpdate_InstallDeploymentHistoryId" ON "EntityUpdate" ("InstallDeploymentHistoryId");

CREATE INDEX "IX_EntityUpdate_InstalledAssetId" ON "EntityUpdate" ("InstalledAssetId");

CREATE INDEX "IX_EntityUpdate_InvoiceId" ON "EntityUpdate" ("InvoiceId");

CREATE INDEX "IX_EntityUpdate_LocationId" ON "EntityUpdate" ("LocationId");

CREATE INDEX "IX_EntityUpdate_PreviousUpdateId" ON "EntityUpdate" ("PreviousUpdateId");

CREATE INDEX "IX_EntityUpdate_PriorityId" ON "EntityUpdate" ("PriorityId");

CREATE INDEX "IX_EntityUpdate_RuleId" ON "EntityUpdate" ("RuleId");

CREATE INDEX "IX_EntityUpdate_SrId" ON "EntityUpdate" ("SrId");

CREATE INDEX "IX_EntityUpdate_SRUpdate_HistoryId" ON "EntityUpdate" ("SRUpdate_HistoryId");

CREATE INDEX "IX_EntityUpdate_StateUpdateId" ON "EntityUpdate" ("StateUpdateId");

CREATE UNIQUE INDEX "IX_EntityUpdate_SyncId" ON "EntityUpdate" ("SyncId");

CREATE INDEX "IX_EntityUpdate_TaskId" ON "EntityUpdate" ("TaskId");

CREATE INDEX "IX_EntityUpdate_TaskStatusReasonId" ON "EntityUpdate" ("TaskStatusReasonId");

CREATE INDEX "IX_EntityUpdate_TriggerUpdateId" ON "EntityUpdate" ("TriggerUpdateId");

CREATE INDEX "IX_EntityUpdate_UninstallDeploymentHistoryId" ON "EntityUpdate" ("UninstallDeploymentHistoryId");

CREATE INDEX "IX_EntityUpdate_UninstalledAssetId" ON "EntityUpdate" ("UninstalledAssetId");

CREATE INDEX "IX_EntityUpdate_UpdatedById" ON "EntityUpdate" ("UpdatedById");

CREATE UNIQUE INDEX "IX_EntityUpdate_Uuid" ON "EntityUpdate" ("Uuid");

CREATE INDEX "IX_EntityUpdate_WtId" ON "EntityUpdate" ("WtId");

CREATE UNIQUE INDEX "IX_EntityUpdateGroup_SyncId" ON "EntityUpdateGroup" ("SyncId");

CREATE UNIQUE INDEX "IX_FeedbackJob_SyncId" ON "FeedbackJob" ("SyncId");

CREATE UNIQUE INDEX "IX_FileMetaData_Digest" ON "FileMetaData" ("Digest");

CREATE UNIQUE INDEX "IX_FileMetaData_SyncId" ON "FileMetaData" ("SyncId");

CREATE INDEX "IX_FileMetaData_UserId" ON "FileMetaData" ("UserId");

CREATE UNIQUE INDEX "IX_Holiday_CalendarId_HolidayYear_HolidayMonth_HolidayDay" ON "Holiday" ("CalendarId", "HolidayYear", "HolidayMonth", "HolidayDay");

CREATE UNIQUE INDEX "IX_Holiday_SyncId" ON "Holiday" ("SyncId");

CREATE INDEX "IX_InitialDeviceIssue_AssetId" ON "InitialDeviceIssue" ("AssetId");

CREATE INDEX "IX_InitialDeviceIssue_CauseId" ON "InitialDeviceIssue" ("CauseId");

CREATE INDEX "IX_InitialDeviceIssue_DeviceId" ON "InitialDeviceIssue" ("DeviceId");

CREATE INDEX "IX_InitialDeviceIssue_DeviceIssueId" ON "InitialDeviceIssue" ("DeviceIssueId");

CREATE INDEX "IX_InitialDeviceIssue_LocationId" ON "InitialDeviceIssue" ("LocationId");

CREATE INDEX "IX_InitialDeviceIssue_ResolutionId" ON "InitialDeviceIssue" ("ResolutionId");

CREATE INDEX "IX_InitialDeviceIssue_ResolveBeforeId" ON "InitialDeviceIssue" ("ResolveBeforeId");

CREATE UNIQUE INDEX "IX_InitialDeviceIssue_SrId_DeviceId" ON "InitialDeviceIssue" ("SrId", "DeviceId");

CREATE UNIQUE INDEX "IX_InitialDeviceIssue_SyncId" ON "InitialDeviceIssue" ("SyncId");

CREATE UNIQUE INDEX "IX_InitialDeviceIssue_Uuid" ON "InitialDeviceIssue" ("Uuid");

CREATE UNIQUE INDEX "IX_InstanceSetting_SyncId" ON "InstanceSetting" ("SyncId");

CREATE INDEX "IX_Invoice_CreatedById" ON "Invoice" ("CreatedById");

CREATE UNIQUE INDEX "IX_Invoice_LastStateUpdateId" ON "Invoice" ("LastStateUpdateId");

CREATE UNIQUE INDEX "IX_Invoice_LastUpdateId" ON "Invoice" ("LastUpdateId");

CREATE UNIQUE INDEX "IX_Invoice_Number" ON "Invoice" ("Number");

CREATE UNIQUE INDEX "IX_Invoice_SrId" ON "Invoice" ("SrId");

CREATE INDEX "IX_Invoice_StateId" ON "Invoice" ("StateId");

CREATE UNIQUE INDEX "IX_Invoice_SyncId" ON "Invoice" ("SyncId");

CREATE INDEX "IX_Invoice_UpdatedById" ON "Invoice" ("UpdatedById");

CREATE INDEX "IX_InvoiceItem_InvoiceId" ON "InvoiceItem" ("InvoiceId");

CREATE UNIQUE INDEX "IX_InvoiceItem_SyncId" ON "InvoiceItem" ("SyncId");

CREATE UNIQUE INDEX "IX_JobNumber_CompositeJobNumber" ON "JobNumber" ("CompositeJobNumber");

CREATE INDEX "IX_JobNumber_CreatedById" ON "JobNumber" ("CreatedById");

CREATE INDEX "IX_JobNumber_CustomerId" ON "JobNumber" ("CustomerId");

CREATE UNIQUE INDEX "IX_JobNumber_SyncId" ON "JobNumber" ("SyncId");

CREATE INDEX "IX_JobNumber_UpdatedById" ON "JobNumber" ("UpdatedById");

CREATE UNIQUE INDEX "IX_LaborCategory_Name" ON "LaborCategory" ("Name");

CREATE UNIQUE INDEX "IX_LaborCategory_SyncId" ON "LaborCategory" ("SyncId");

CREATE INDEX "IX_LaborRate_LaborCategoryId" ON "LaborRate" ("LaborCategoryId");

CREATE UNIQUE INDEX "IX_LaborRate_RateTerm_LaborCategoryId_ServiceTermsId" ON "LaborRate" ("RateTerm", "LaborCategoryId", "ServiceTermsId");

CREATE INDEX "IX_LaborRate_ServiceTermsId" ON "LaborRate" ("ServiceTermsId");

CREATE UNIQUE INDEX "IX_LaborRate_SyncId" ON "LaborRate" ("SyncId");

CREATE UNIQUE INDEX "IX_LocalSetting_SyncId" ON "LocalSetting" ("SyncId");

CREATE INDEX "IX_Location_CreatedById" ON "Location" ("CreatedById");

CREATE UNIQUE INDEX "IX_Location_MaterializedPath_Path" ON "Location" ("MaterializedPath_Path");

CREATE INDEX "IX_Location_Name_Description" ON "Location" ("Name", "Description");

CREATE UNIQUE INDEX "IX_Location_Name_ParentId" ON "Location" ("Name", "ParentId");

CREATE INDEX "IX_Location_ParentId" ON "Location" ("ParentId");

CREATE INDEX "IX_Location_SortFullPathName" ON "Location" ("SortFullPathName");

CREATE INDEX "IX_Location_SortName" ON "Location" ("SortName");

CREATE UNIQUE INDEX "IX_Location_SyncId" ON "Location" ("SyncId");

CREATE INDEX "IX_Location_TypeId" ON "Location" ("TypeId");

CREATE INDEX "IX_Location_UpdatedById" ON "Location" ("UpdatedById");

CREATE UNIQUE INDEX "IX_Location_Uuid" ON "Location" ("Uuid");

CREATE INDEX "IX_LocationAttributeChoice_AttributeId_ValueId" ON "LocationAttributeChoice" ("AttributeId", "ValueId");

CREATE INDEX "IX_LocationAttributeChoice_LocationId" ON "LocationAttributeChoice" ("LocationId");

CREATE UNIQUE INDEX "IX_LocationAttributeChoice_SyncId" ON "LocationAttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_LocationAttributeChoice_Uuid" ON "LocationAttributeChoice" ("Uuid");

CREATE INDEX "IX_LocationAttributeChoice_ValueId" ON "LocationAttributeChoice" ("ValueId");

CREATE UNIQUE INDEX "IX_LocationAttributeContract_AttributeId_ContractId" ON "LocationAttributeContract" ("AttributeId", "ContractId");

CREATE INDEX "IX_LocationAttributeContract_ContractId" ON "LocationAttributeContract" ("ContractId");

CREATE UNIQUE INDEX "IX_LocationAttributeContract_SyncId" ON "LocationAttributeContract" ("SyncId");

CREATE INDEX "IX_LocationAttributeDatetime_AttributeId_Value" ON "LocationAttributeDatetime" ("AttributeId", "Value");

CREATE INDEX "IX_LocationAttributeDatetime_LocationId" ON "LocationAttributeDatetime" ("LocationId");

CREATE UNIQUE INDEX "IX_LocationAttributeDatetime_SyncId" ON "LocationAttributeDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_LocationAttributeDatetime_Uuid" ON "LocationAttributeDatetime" ("Uuid");

CREATE INDEX "IX_LocationAttributeDouble_AttributeId_Value" ON "LocationAttributeDouble" ("AttributeId", "Value");

CREATE INDEX "IX_LocationAttributeDouble_LocationId" ON "LocationAttributeDouble" ("LocationId");

CREATE UNIQUE INDEX "IX_LocationAttributeDouble_SyncId" ON "LocationAttributeDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_LocationAttributeDouble_Uuid" ON "LocationAttributeDouble" ("Uuid");

CREATE INDEX "IX_LocationAttributeLong_AttributeId_Value" ON "LocationAttributeLong" ("AttributeId", "Value");

CREATE INDEX "IX_LocationAttributeLong_LocationId" ON "LocationAttributeLong" ("LocationId");

CREATE UNIQUE INDEX "IX_LocationAttributeLong_SyncId" ON "LocationAttributeLong" ("SyncId");

CREATE UNIQUE INDEX "IX_LocationAttributeLong_Uuid" ON "LocationAttributeLong" ("Uuid");

CREATE INDEX "IX_LocationAttributeString_AttributeId" ON "LocationAttributeString" ("AttributeId");

CREATE INDEX "IX_LocationAttributeString_LocationId" ON "LocationAttributeString" ("LocationId");

CREATE UNIQUE INDEX "IX_LocationAttributeString_SyncId" ON "LocationAttributeString" ("SyncId");

CREATE UNIQUE INDEX "IX_LocationAttributeString_Uuid" ON "LocationAttributeString" ("Uuid");

CREATE UNIQUE INDEX "IX_LocationType_Name" ON "LocationType" ("Name");

CREATE UNIQUE INDEX "IX_LocationType_SyncId" ON "LocationType" ("SyncId");

CREATE INDEX "IX_LocationTypeAttribute_AttributeId" ON "LocationTypeAttribute" ("AttributeId");

CREATE INDEX "IX_LocationTypeAttribute_ChoiceDefaultValueId" ON "LocationTypeAttribute" ("ChoiceDefaultValueId");

CREATE INDEX "IX_LocationTypeAttribute_DefaultFileId" ON "LocationTypeAttribute" ("DefaultFileId");

CREATE UNIQUE INDEX "IX_LocationTypeAttribute_LocationTypeId_AttributeId" ON "LocationTypeAttribute" ("LocationTypeId", "AttributeId");

CREATE UNIQUE INDEX "IX_LocationTypeAttribute_SyncId" ON "LocationTypeAttribute" ("SyncId");

CREATE UNIQUE INDEX "IX_LocationTypeAttribute_Uuid" ON "LocationTypeAttribute" ("Uuid");

CREATE INDEX "IX_LocationTypeParent_ParentId" ON "LocationTypeParent" ("ParentId");

CREATE UNIQUE INDEX "IX_LocationTypeParent_SyncId" ON "LocationTypeParent" ("SyncId");

CREATE UNIQUE INDEX "IX_LocationTypeParent_TypeId_ParentId" ON "LocationTypeParent" ("TypeId", "ParentId");

CREATE INDEX "IX_LogicalState_DTYPE" ON "LogicalState" ("DTYPE");

CREATE UNIQUE INDEX "IX_LogicalState_StateId_Kind" ON "LogicalState" ("StateId", "Kind");

CREATE UNIQUE INDEX "IX_LogicalState_SyncId" ON "LogicalState" ("SyncId");

CREATE INDEX "IX_MachineTransition_DTYPE" ON "MachineTransition" ("DTYPE");

CREATE UNIQUE INDEX "IX_MachineTransition_MachineId_SourceId_TargetId_Name" ON "MachineTransition" ("MachineId", "SourceId", "TargetId", "Name");

CREATE INDEX "IX_MachineTransition_PermissionId" ON "MachineTransition" ("PermissionId");

CREATE INDEX "IX_MachineTransition_SourceId" ON "MachineTransition" ("SourceId");

CREATE UNIQUE INDEX "IX_MachineTransition_SyncId" ON "MachineTransition" ("SyncId");

CREATE INDEX "IX_MachineTransition_TargetId" ON "MachineTransition" ("TargetId");

CREATE INDEX "IX_MachineTransition_UndoTransitionId" ON "MachineTransition" ("UndoTransitionId");

CREATE INDEX "IX_MaterialUsage_ModelId" ON "MaterialUsage" ("ModelId");

CREATE UNIQUE INDEX "IX_MaterialUsage_SyncId" ON "MaterialUsage" ("SyncId");

CREATE INDEX "IX_MaterialUsage_UpdateId" ON "MaterialUsage" ("UpdateId");

CREATE UNIQUE INDEX "IX_MaterialUsage_Uuid" ON "MaterialUsage" ("Uuid");

CREATE UNIQUE INDEX "IX_MiscellaneousUsage_SyncId" ON "MiscellaneousUsage" ("SyncId");

CREATE INDEX "IX_MiscellaneousUsage_UpdateId" ON "MiscellaneousUsage" ("UpdateId");

CREATE UNIQUE INDEX "IX_MiscellaneousUsage_Uuid" ON "MiscellaneousUsage" ("Uuid");

CREATE UNIQUE INDEX "IX_Organization_Name" ON "Organization" ("Name");

CREATE UNIQUE INDEX "IX_Organization_SyncId" ON "Organization" ("SyncId");

CREATE UNIQUE INDEX "IX_Organization_Uuid" ON "Organization" ("Uuid");

CREATE UNIQUE INDEX "IX_OrganizationPointOfContact_OrganizationId_PointOfContactId" ON "OrganizationPointOfContact" ("OrganizationId", "PointOfContactId");

CREATE UNIQUE INDEX "IX_OrganizationPointOfContact_PointOfContactId" ON "OrganizationPointOfContact" ("PointOfContactId");

CREATE UNIQUE INDEX "IX_OrganizationPointOfContact_SyncId" ON "OrganizationPointOfContact" ("SyncId");

CREATE UNIQUE INDEX "IX_OrganizationRole_OrganizationId_Role" ON "OrganizationRole" ("OrganizationId", "Role");

CREATE UNIQUE INDEX "IX_OrganizationRole_SyncId" ON "OrganizationRole" ("SyncId");

CREATE UNIQUE INDEX "IX_OrganizationUser_OrganizationId_UserId" ON "OrganizationUser" ("OrganizationId", "UserId");

CREATE UNIQUE INDEX "IX_OrganizationUser_SyncId" ON "OrganizationUser" ("SyncId");

CREATE INDEX "IX_OrganizationUser_UserId" ON "OrganizationUser" ("UserId");

CREATE UNIQUE INDEX "IX_PaymentTerms_SyncId" ON "PaymentTerms" ("SyncId");

CREATE INDEX "IX_Permission_CreatedById" ON "Permission" ("CreatedById");

CREATE UNIQUE INDEX "IX_Permission_Entity_Mode" ON "Permission" ("Entity", "Mode");

CREATE UNIQUE INDEX "IX_Permission_SyncId" ON "Permission" ("SyncId");

CREATE INDEX "IX_Permission_UpdatedById" ON "Permission" ("UpdatedById");

CREATE INDEX "IX_Person_AuthenticationProviderId" ON "Person" ("AuthenticationProviderId");

CREATE INDEX "IX_Person_CreatedById" ON "Person" ("CreatedById");

CREATE INDEX "IX_Person_DTYPE" ON "Person" ("DTYPE");

CREATE UNIQUE INDEX "IX_Person_Name_AuthenticationProviderId" ON "Person" ("Name", "AuthenticationProviderId");

CREATE INDEX "IX_Person_RequestedById" ON "Person" ("RequestedById");

CREATE UNIQUE INDEX "IX_Person_SyncId" ON "Person" ("SyncId");

CREATE INDEX "IX_Person_UpdatedById" ON "Person" ("UpdatedById");

CREATE INDEX "IX_PersonHistory_AuthenticationProviderId" ON "PersonHistory" ("AuthenticationProviderId");

CREATE INDEX "IX_PersonHistory_CreatedById" ON "PersonHistory" ("CreatedById");

CREATE INDEX "IX_PersonHistory_DTYPE" ON "PersonHistory" ("DTYPE");

CREATE UNIQUE INDEX "IX_PersonHistory_SyncId" ON "PersonHistory" ("SyncId");

CREATE INDEX "IX_PersonHistory_UserId" ON "PersonHistory" ("UserId");

CREATE INDEX "IX_PMPlan_ContractId" ON "PMPlan" ("ContractId");

CREATE INDEX "IX_PMPlan_CreatedById" ON "PMPlan" ("CreatedById");

CREATE INDEX "IX_PMPlan_Name" ON "PMPlan" ("Name");

CREATE UNIQUE INDEX "IX_PMPlan_SyncId" ON "PMPlan" ("SyncId");

CREATE INDEX "IX_PMPlan_UpdatedById" ON "PMPlan" ("UpdatedById");

CREATE INDEX "IX_PMPlanDevice_DeviceId" ON "PMPlanDevice" ("DeviceId");

CREATE UNIQUE INDEX "IX_PMPlanDevice_PlanId_DeviceId" ON "PMPlanDevice" ("PlanId", "DeviceId");

CREATE UNIQUE INDEX "IX_PMPlanDevice_SyncId" ON "PMPlanDevice" ("SyncId");

CREATE INDEX "IX_PMPlanDeviceType_DeviceTypeId" ON "PMPlanDeviceType" ("DeviceTypeId");

CREATE UNIQUE INDEX "IX_PMPlanDeviceType_PlanId_DeviceTypeId" ON "PMPlanDeviceType" ("PlanId", "DeviceTypeId");

CREATE UNIQUE INDEX "IX_PMPlanDeviceType_SyncId" ON "PMPlanDeviceType" ("SyncId");

CREATE INDEX "IX_PMPlanLocation_LocationId" ON "PMPlanLocation" ("LocationId");

CREATE UNIQUE INDEX "IX_PMPlanLocation_PlanId_LocationId" ON "PMPlanLocation" ("PlanId", "LocationId");

CREATE UNIQUE INDEX "IX_PMPlanLocation_SyncId" ON "PMPlanLocation" ("SyncId");

CREATE INDEX "IX_PMPlanWorkForm_FormId" ON "PMPlanWorkForm" ("FormId");

CREATE UNIQUE INDEX "IX_PMPlanWorkForm_PlanId_FormId" ON "PMPlanWorkForm" ("PlanId", "FormId");

CREATE UNIQUE INDEX "IX_PMPlanWorkForm_SyncId" ON "PMPlanWorkForm" ("SyncId");

CREATE INDEX "IX_PMRule_CategoryId" ON "PMRule" ("CategoryId");

CREATE INDEX "IX_PMRule_ContractId" ON "PMRule" ("ContractId");

CREATE INDEX "IX_PMRule_CreatedById" ON "PMRule" ("CreatedById");

CREATE INDEX "IX_PMRule_JobNumberId" ON "PMRule" ("JobNumberId");

CREATE UNIQUE INDEX "IX_PMRule_LastUpdateId" ON "PMRule" ("LastUpdateId");

CREATE INDEX "IX_PMRule_Name" ON "PMRule" ("Name");

CREATE UNIQUE INDEX "IX_PMRule_SyncId" ON "PMRule" ("SyncId");

CREATE INDEX "IX_PMRule_UpdatedById" ON "PMRule" ("UpdatedById");

CREATE UNIQUE INDEX "IX_PMRuleAssignee_RuleId_UserId" ON "PMRuleAssignee" ("RuleId", "UserId");

CREATE UNIQUE INDEX "IX_PMRuleAssignee_SyncId" ON "PMRuleAssignee" ("SyncId");

CREATE INDEX "IX_PMRuleAssignee_UserId" ON "PMRuleAssignee" ("UserId");

CREATE UNIQUE INDEX "IX_PMRuleDevice_DeviceId_WorkFormId" ON "PMRuleDevice" ("DeviceId", "WorkFormId");

CREATE INDEX "IX_PMRuleDevice_RuleId" ON "PMRuleDevice" ("RuleId");

CREATE UNIQUE INDEX "IX_PMRuleDevice_SyncId" ON "PMRuleDevice" ("SyncId");

CREATE INDEX "IX_PMRuleDevice_WorkFormId" ON "PMRuleDevice" ("WorkFormId");

CREATE UNIQUE INDEX "IX_PMRuleDeviceLogicalStateType_RuleId_LogicalStateType" ON "PMRuleDeviceLogicalStateType" ("RuleId", "LogicalStateType");

CREATE UNIQUE INDEX "IX_PMRuleDeviceLogicalStateType_SyncId" ON "PMRuleDeviceLogicalStateType" ("SyncId");

CREATE UNIQUE INDEX "IX_PMRuleDeviceType_DeviceTypeId_WorkFormId" ON "PMRuleDeviceType" ("DeviceTypeId", "WorkFormId");

CREATE INDEX "IX_PMRuleDeviceType_RuleId" ON "PMRuleDeviceType" ("RuleId");

CREATE UNIQUE INDEX "IX_PMRuleDeviceType_SyncId" ON "PMRuleDeviceType" ("SyncId");

CREATE INDEX "IX_PMRuleDeviceType_WorkFormId" ON "PMRuleDeviceType" ("WorkFormId");

CREATE INDEX "IX_PMRuleLocation_LocationId" ON "PMRuleLocation" ("LocationId");

CREATE UNIQUE INDEX "IX_PMRuleLocation_RuleId_LocationId" ON "PMRuleLocation" ("RuleId", "LocationId");

CREATE UNIQUE INDEX "IX_PMRuleLocation_SyncId" ON "PMRuleLocation" ("SyncId");

CREATE INDEX "IX_PMRuleParentDevice_ParentId" ON "PMRuleParentDevice" ("ParentId");

CREATE INDEX "IX_PMRuleParentDevice_RuleId" ON "PMRuleParentDevice" ("RuleId");

CREATE UNIQUE INDEX "IX_PMRuleParentDevice_SyncId" ON "PMRuleParentDevice" ("SyncId");

CREATE UNIQUE INDEX "IX_PointOfContact_SyncId" ON "PointOfContact" ("SyncId");

CREATE INDEX "IX_PowerDBDeviceGuid_CreatedById" ON "PowerDBDeviceGuid" ("CreatedById");

CREATE UNIQUE INDEX "IX_PowerDBDeviceGuid_DeviceGuid_PowerDbAssetGuid_FormGuid" ON "PowerDBDeviceGuid" ("DeviceGuid", "PowerDbAssetGuid", "FormGuid");

CREATE UNIQUE INDEX "IX_PowerDBDeviceGuid_SyncId" ON "PowerDBDeviceGuid" ("SyncId");

CREATE UNIQUE INDEX "IX_PrintoutRecipient_ContractId_UserId_Entity" ON "PrintoutRecipient" ("ContractId", "UserId", "Entity");

CREATE UNIQUE INDEX "IX_PrintoutRecipient_SyncId" ON "PrintoutRecipient" ("SyncId");

CREATE INDEX "IX_PrintoutRecipient_UserId" ON "PrintoutRecipient" ("UserId");

CREATE INDEX "IX_Priority_ContractId" ON "Priority" ("ContractId");

CREATE INDEX "IX_Priority_PriorityEnum_ContractId" ON "Priority" ("PriorityEnum", "ContractId");

CREATE UNIQUE INDEX "IX_Priority_SyncId" ON "Priority" ("SyncId");

CREATE INDEX "IX_ProblemCause_ApprovedById" ON "ProblemCause" ("ApprovedById");

CREATE INDEX "IX_ProblemCause_CreatedById" ON "ProblemCause" ("CreatedById");

CREATE UNIQUE INDEX "IX_ProblemCause_MaterializedPath_Path" ON "ProblemCause" ("MaterializedPath_Path");

CREATE UNIQUE INDEX "IX_ProblemCause_Name" ON "ProblemCause" ("Name");

CREATE INDEX "IX_ProblemCause_ParentId" ON "ProblemCause" ("ParentId");

CREATE UNIQUE INDEX "IX_ProblemCause_SyncId" ON "ProblemCause" ("SyncId");

CREATE INDEX "IX_ProblemCause_UpdatedById" ON "ProblemCause" ("UpdatedById");

CREATE UNIQUE INDEX "IX_ProblemCause_Uuid" ON "ProblemCause" ("Uuid");

CREATE INDEX "IX_ProductionCell_CreatedById" ON "ProductionCell" ("CreatedById");

CREATE INDEX "IX_ProductionCell_ProductionLineId" ON "ProductionCell" ("ProductionLineId");

CREATE UNIQUE INDEX "IX_ProductionCell_SyncId" ON "ProductionCell" ("SyncId");

CREATE INDEX "IX_ProductionCell_UpdatedById" ON "ProductionCell" ("UpdatedById");

CREATE INDEX "IX_ProductionCellDeviceType_DeviceTypeId" ON "ProductionCellDeviceType" ("DeviceTypeId");

CREATE INDEX "IX_ProductionCellDeviceType_ProductionCellId" ON "ProductionCellDeviceType" ("ProductionCellId");

CREATE UNIQUE INDEX "IX_ProductionCellDeviceType_SyncId" ON "ProductionCellDeviceType" ("SyncId");

CREATE INDEX "IX_ProductionCellPerson_AssigneeId" ON "ProductionCellPerson" ("AssigneeId");

CREATE INDEX "IX_ProductionCellPerson_ProductionCellId" ON "ProductionCellPerson" ("ProductionCellId");

CREATE UNIQUE INDEX "IX_ProductionCellPerson_SyncId" ON "ProductionCellPerson" ("SyncId");

CREATE INDEX "IX_ProductionCellTaskTemplateType_ProductionCellId" ON "ProductionCellTaskTemplateType" ("ProductionCellId");

CREATE UNIQUE INDEX "IX_ProductionCellTaskTemplateType_SyncId" ON "ProductionCellTaskTemplateType" ("SyncId");

CREATE INDEX "IX_ProductionCellTaskTemplateType_TaskTemplateTypeId" ON "ProductionCellTaskTemplateType" ("TaskTemplateTypeId");

CREATE UNIQUE INDEX "IX_ProductionLine_SyncId" ON "ProductionLine" ("SyncId");

CREATE INDEX "IX_PurchaseOrder_BomId" ON "PurchaseOrder" ("BomId");

CREATE UNIQUE INDEX "IX_PurchaseOrder_SyncId" ON "PurchaseOrder" ("SyncId");

CREATE INDEX "IX_PurchaseOrderLine_PurchaseOrderId" ON "PurchaseOrderLine" ("PurchaseOrderId");

CREATE UNIQUE INDEX "IX_PurchaseOrderLine_SyncId" ON "PurchaseOrderLine" ("SyncId");

CREATE UNIQUE INDEX "IX_RequestLog_SyncId" ON "RequestLog" ("SyncId");

CREATE INDEX "IX_RequestLog_UserId" ON "RequestLog" ("UserId");

CREATE INDEX "IX_Resolution_ApprovedById" ON "Resolution" ("ApprovedById");

CREATE INDEX "IX_Resolution_CreatedById" ON "Resolution" ("CreatedById");

CREATE UNIQUE INDEX "IX_Resolution_Name" ON "Resolution" ("Name");

CREATE UNIQUE INDEX "IX_Resolution_SyncId" ON "Resolution" ("SyncId");

CREATE INDEX "IX_Resolution_UpdatedById" ON "Resolution" ("UpdatedById");

CREATE UNIQUE INDEX "IX_Resolution_Uuid" ON "Resolution" ("Uuid");

CREATE UNIQUE INDEX "IX_Role_SyncId" ON "Role" ("SyncId");

CREATE INDEX "IX_RolePermission_PermissionId" ON "RolePermission" ("PermissionId");

CREATE UNIQUE INDEX "IX_RolePermission_RoleId_PermissionId" ON "RolePermission" ("RoleId", "PermissionId");

CREATE UNIQUE INDEX "IX_RolePermission_SyncId" ON "RolePermission" ("SyncId");

CREATE UNIQUE INDEX "IX_ServerUpdateDependency_JobId_Type_Name_Reference" ON "ServerUpdateDependency" ("JobId", "Type", "Name", "Reference");

CREATE UNIQUE INDEX "IX_ServerUpdateDependency_SyncId" ON "ServerUpdateDependency" ("SyncId");

CREATE UNIQUE INDEX "IX_ServerUpdateJob_SyncId" ON "ServerUpdateJob" ("SyncId");

CREATE UNIQUE INDEX "IX_ServerUpdatePayload_JobId" ON "ServerUpdatePayload" ("JobId");

CREATE UNIQUE INDEX "IX_ServerUpdatePayload_SyncId" ON "ServerUpdatePayload" ("SyncId");

CREATE UNIQUE INDEX "IX_ServerUpdateRollbackRefresh_JobId" ON "ServerUpdateRollbackRefresh" ("JobId");

CREATE UNIQUE INDEX "IX_ServerUpdateRollbackRefresh_SyncId" ON "ServerUpdateRollbackRefresh" ("SyncId");

CREATE INDEX "IX_ServiceBudget_ContractId" ON "ServiceBudget" ("ContractId");

CREATE INDEX "IX_ServiceBudget_CreatedById" ON "ServiceBudget" ("CreatedById");

CREATE UNIQUE INDEX "IX_ServiceBudget_SyncId" ON "ServiceBudget" ("SyncId");

CREATE INDEX "IX_ServiceBudget_UpdatedById" ON "ServiceBudget" ("UpdatedById");

CREATE INDEX "IX_ServiceBudgetCategory_CategoryId" ON "ServiceBudgetCategory" ("CategoryId");

CREATE INDEX "IX_ServiceBudgetCategory_ServiceBudgetId" ON "ServiceBudgetCategory" ("ServiceBudgetId");

CREATE UNIQUE INDEX "IX_ServiceBudgetCategory_SyncId" ON "ServiceBudgetCategory" ("SyncId");

CREATE INDEX "IX_ServiceBudgetLocation_LocationId" ON "ServiceBudgetLocation" ("LocationId");

CREATE INDEX "IX_ServiceBudgetLocation_ServiceBudgetId" ON "ServiceBudgetLocation" ("ServiceBudgetId");

CREATE UNIQUE INDEX "IX_ServiceBudgetLocation_SyncId" ON "ServiceBudgetLocation" ("SyncId");

CREATE UNIQUE INDEX "IX_ServiceTerms_ContractId" ON "ServiceTerms" ("ContractId");

CREATE INDEX "IX_ServiceTerms_PaymentTermsId" ON "ServiceTerms" ("PaymentTermsId");

CREATE UNIQUE INDEX "IX_ServiceTerms_PriorityId" ON "ServiceTerms" ("PriorityId");

CREATE UNIQUE INDEX "IX_ServiceTerms_SyncId" ON "ServiceTerms" ("SyncId");

CREATE INDEX "IX_SmsContractNotificationRule_ContractId" ON "SmsContractNotificationRule" ("ContractId");

CREATE INDEX "IX_SmsContractNotificationRule_CreatedById" ON "SmsContractNotificationRule" ("CreatedById");

CREATE INDEX "IX_SmsContractNotificationRule_PersonId" ON "SmsContractNotificationRule" ("PersonId");

CREATE UNIQUE INDEX "IX_SmsContractNotificationRule_SyncId" ON "SmsContractNotificationRule" ("SyncId");

CREATE INDEX "IX_SmsContractNotificationRule_UpdatedById" ON "SmsContractNotificationRule" ("UpdatedById");

CREATE UNIQUE INDEX "IX_SmsContractNotificationRule_Uuid" ON "SmsContractNotificationRule" ("Uuid");

CREATE INDEX "IX_SR_BudgetId" ON "SR" ("BudgetId");

CREATE INDEX "IX_SR_CategoryId" ON "SR" ("CategoryId");

CREATE INDEX "IX_SR_CauseId" ON "SR" ("CauseId");

CREATE INDEX "IX_SR_ContractId" ON "SR" ("ContractId");

CREATE INDEX "IX_SR_Created" ON "SR" ("Created");

CREATE INDEX "IX_SR_CreatedById" ON "SR" ("CreatedById");

CREATE INDEX "IX_SR_CreatedFromFieldId" ON "SR" ("CreatedFromFieldId");

CREATE INDEX "IX_SR_CreatedFromTaskId_CreatedFromFieldId" ON "SR" ("CreatedFromTaskId", "CreatedFromFieldId");

CREATE INDEX "IX_SR_DeviceId" ON "SR" ("DeviceId");

CREATE INDEX "IX_SR_DrawingPinId" ON "SR" ("DrawingPinId");

CREATE INDEX "IX_SR_EstimateFileId" ON "SR" ("EstimateFileId");

CREATE INDEX "IX_SR_InitialCauseId" ON "SR" ("InitialCauseId");

CREATE INDEX "IX_SR_JobNumberId" ON "SR" ("JobNumberId");

CREATE UNIQUE INDEX "IX_SR_LastStateUpdateId" ON "SR" ("LastStateUpdateId");

CREATE UNIQUE INDEX "IX_SR_LastUpdateId" ON "SR" ("LastUpdateId");

CREATE INDEX "IX_SR_LocationId" ON "SR" ("LocationId");

CREATE UNIQUE INDEX "IX_SR_Number" ON "SR" ("Number");

CREATE INDEX "IX_SR_OccurrenceDate" ON "SR" ("OccurrenceDate");

CREATE INDEX "IX_SR_PmRuleId" ON "SR" ("PmRuleId");

CREATE INDEX "IX_SR_PriorityId" ON "SR" ("PriorityId");

CREATE INDEX "IX_SR_ResolutionId" ON "SR" ("ResolutionId");

CREATE INDEX "IX_SR_SourceRuleId" ON "SR" ("SourceRuleId");

CREATE INDEX "IX_SR_SourceRuleLocationTypeId" ON "SR" ("SourceRuleLocationTypeId");

CREATE INDEX "IX_SR_StateId" ON "SR" ("StateId");

CREATE INDEX "IX_SR_StateReasonId" ON "SR" ("StateReasonId");

CREATE UNIQUE INDEX "IX_SR_SyncId" ON "SR" ("SyncId");

CREATE INDEX "IX_SR_TransferredFromId" ON "SR" ("TransferredFromId");

CREATE INDEX "IX_SR_UpdatedById" ON "SR" ("UpdatedById");

CREATE UNIQUE INDEX "IX_SR_Uuid" ON "SR" ("Uuid");

CREATE UNIQUE INDEX "IX_SRAssignee_SrId_UserId" ON "SRAssignee" ("SrId", "UserId");

CREATE UNIQUE INDEX "IX_SRAssignee_SyncId" ON "SRAssignee" ("SyncId");

CREATE INDEX "IX_SRAssignee_UserId" ON "SRAssignee" ("UserId");

CREATE INDEX "IX_SRAttributeChoice_AttributeId_ValueId" ON "SRAttributeChoice" ("AttributeId", "ValueId");

CREATE INDEX "IX_SRAttributeChoice_SrId" ON "SRAttributeChoice" ("SrId");

CREATE UNIQUE INDEX "IX_SRAttributeChoice_SyncId" ON "SRAttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_SRAttributeChoice_Uuid" ON "SRAttributeChoice" ("Uuid");

CREATE INDEX "IX_SRAttributeChoice_ValueId" ON "SRAttributeChoice" ("ValueId");

CREATE INDEX "IX_SRAttributeDatetime_AttributeId_Value" ON "SRAttributeDatetime" ("AttributeId", "Value");

CREATE INDEX "IX_SRAttributeDatetime_SrId" ON "SRAttributeDatetime" ("SrId");

CREATE UNIQUE INDEX "IX_SRAttributeDatetime_SyncId" ON "SRAttributeDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_SRAttributeDatetime_Uuid" ON "SRAttributeDatetime" ("Uuid");

CREATE INDEX "IX_SRAttributeDouble_AttributeId_Value" ON "SRAttributeDouble" ("AttributeId", "Value");

CREATE INDEX "IX_SRAttributeDouble_SrId" ON "SRAttributeDouble" ("SrId");

CREATE UNIQUE INDEX "IX_SRAttributeDouble_SyncId" ON "SRAttributeDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_SRAttributeDouble_Uuid" ON "SRAttributeDouble" ("Uuid");

CREATE INDEX "IX_SRAttributeLong_AttributeId_Value" ON "SRAttributeLong" ("AttributeId", "Value");

CREATE INDEX "IX_SRAttributeLong_SrId" ON "SRAttributeLong" ("SrId");

CREATE UNIQUE INDEX "IX_SRAttributeLong_SyncId" ON "SRAttributeLong" ("SyncId");

CREATE UNIQUE INDEX "IX_SRAttributeLong_Uuid" ON "SRAttributeLong" ("Uuid");

CREATE INDEX "IX_SRAttributeString_AttributeId" ON "SRAttributeString" ("AttributeId");

CREATE INDEX "IX_SRAttributeString_SrId" ON "SRAttributeString" ("SrId");

CREATE UNIQUE INDEX "IX_SRAttributeString_SyncId" ON "SRAttributeString" ("SyncId");

CREATE UNIQUE INDEX "IX_SRAttributeString_Uuid" ON "SRAttributeString" ("Uuid");

CREATE INDEX "IX_SRCategoryAttribute_AttributeId" ON "SRCategoryAttribute" ("AttributeId");

CREATE UNIQUE INDEX "IX_SRCategoryAttribute_CategoryId_ContractId_AttributeId" ON "SRCategoryAttribute" ("CategoryId", "ContractId", "AttributeId");

CREATE INDEX "IX_SRCategoryAttribute_ChoiceDefaultValueId" ON "SRCategoryAttribute" ("ChoiceDefaultValueId");

CREATE INDEX "IX_SRCategoryAttribute_ContractId" ON "SRCategoryAttribute" ("ContractId");

CREATE INDEX "IX_SRCategoryAttribute_DefaultFileId" ON "SRCategoryAttribute" ("DefaultFileId");

CREATE INDEX "IX_SRCategoryAttribute_SymptomConditionId" ON "SRCategoryAttribute" ("SymptomConditionId");

CREATE UNIQUE INDEX "IX_SRCategoryAttribute_SyncId" ON "SRCategoryAttribute" ("SyncId");

CREATE UNIQUE INDEX "IX_SRCategoryAttribute_Uuid" ON "SRCategoryAttribute" ("Uuid");

CREATE UNIQUE INDEX "IX_SRCategoryAttributeCondition_AssociationId_ChoiceId" ON "SRCategoryAttributeCondition" ("AssociationId", "ChoiceId");

CREATE INDEX "IX_SRCategoryAttributeCondition_ChoiceId" ON "SRCategoryAttributeCondition" ("ChoiceId");

CREATE UNIQUE INDEX "IX_SRCategoryAttributeCondition_SyncId" ON "SRCategoryAttributeCondition" ("SyncId");

CREATE UNIQUE INDEX "IX_SRCategoryAttributeStateBehavior_AssociationId_StateId" ON "SRCategoryAttributeStateBehavior" ("AssociationId", "StateId");

CREATE INDEX "IX_SRCategoryAttributeStateBehavior_StateId" ON "SRCategoryAttributeStateBehavior" ("StateId");

CREATE UNIQUE INDEX "IX_SRCategoryAttributeStateBehavior_SyncId" ON "SRCategoryAttributeStateBehavior" ("SyncId");

CREATE INDEX "IX_SRCategoryAttributeSymptomCondition_AssociationId" ON "SRCategoryAttributeSymptomCondition" ("AssociationId");

CREATE UNIQUE INDEX "IX_SRCategoryAttributeSymptomCondition_SyncId" ON "SRCategoryAttributeSymptomCondition" ("SyncId");

CREATE UNIQUE INDEX "IX_SRCategoryAttributeSymptomConditionSymptom_ConditionId_SymptomId" ON "SRCategoryAttributeSymptomConditionSymptom" ("ConditionId", "SymptomId");

CREATE INDEX "IX_SRCategoryAttributeSymptomConditionSymptom_SymptomId" ON "SRCategoryAttributeSymptomConditionSymptom" ("SymptomId");

CREATE UNIQUE INDEX "IX_SRCategoryAttributeSymptomConditionSymptom_SyncId" ON "SRCategoryAttributeSymptomConditionSymptom" ("SyncId");

CREATE INDEX "IX_SRCategoryDeviceType_CategoryId" ON "SRCategoryDeviceType" ("CategoryId");

CREATE INDEX "IX_SRCategoryDeviceType_DeviceTypeId" ON "SRCategoryDeviceType" ("DeviceTypeId");

CREATE UNIQUE INDEX "IX_SRCategoryDeviceType_SyncId" ON "SRCategoryDeviceType" ("SyncId");

CREATE UNIQUE INDEX "IX_SRCategoryFieldBehavior_CategoryId_Field" ON "SRCategoryFieldBehavior" ("CategoryId", "Field");

CREATE UNIQUE INDEX "IX_SRCategoryFieldBehavior_SyncId" ON "SRCategoryFieldBehavior" ("SyncId");

CREATE INDEX "IX_SRCategoryStateFieldBehavior_StateId" ON "SRCategoryStateFieldBehavior" ("StateId");

CREATE UNIQUE INDEX "IX_SRCategoryStateFieldBehavior_StateMachineLinkId_StateId_Field" ON "SRCategoryStateFieldBehavior" ("StateMachineLinkId", "StateId", "Field");

CREATE UNIQUE INDEX "IX_SRCategoryStateFieldBehavior_SyncId" ON "SRCategoryStateFieldBehavior" ("SyncId");

CREATE UNIQUE INDEX "IX_SRCategorySymptom_CategoryId_SymptomId" ON "SRCategorySymptom" ("CategoryId", "SymptomId");

CREATE INDEX "IX_SRCategorySymptom_SymptomId" ON "SRCategorySymptom" ("SymptomId");

CREATE UNIQUE INDEX "IX_SRCategorySymptom_SyncId" ON "SRCategorySymptom" ("SyncId");

CREATE UNIQUE INDEX "IX_SRDefaultNotification_SyncId" ON "SRDefaultNotification" ("SyncId");

CREATE INDEX "IX_SRDefaultNotification_UserId" ON "SRDefaultNotification" ("UserId");

CREATE INDEX "IX_SRDefaultNotificationEvent_NotificationId" ON "SRDefaultNotificationEvent" ("NotificationId");

CREATE UNIQUE INDEX "IX_SRDefaultNotificationEvent_SyncId" ON "SRDefaultNotificationEvent" ("SyncId");

CREATE INDEX "IX_SRDefaultNotificationState_NotificationId" ON "SRDefaultNotificationState" ("NotificationId");

CREATE INDEX "IX_SRDefaultNotificationState_StateId" ON "SRDefaultNotificationState" ("StateId");

CREATE UNIQUE INDEX "IX_SRDefaultNotificationState_SyncId" ON "SRDefaultNotificationState" ("SyncId");

CREATE INDEX "IX_SRDefaultNotificationStateReason_NotificationId" ON "SRDefaultNotificationStateReason" ("NotificationId");

CREATE INDEX "IX_SRDefaultNotificationStateReason_ReasonId" ON "SRDefaultNotificationStateReason" ("ReasonId");

CREATE UNIQUE INDEX "IX_SRDefaultNotificationStateReason_SyncId" ON "SRDefaultNotificationStateReason" ("SyncId");

CREATE INDEX "IX_SRHistory_CategoryId" ON "SRHistory" ("CategoryId");

CREATE INDEX "IX_SRHistory_ContractId" ON "SRHistory" ("ContractId");

CREATE INDEX "IX_SRHistory_CreatedById" ON "SRHistory" ("CreatedById");

CREATE INDEX "IX_SRHistory_LocationId" ON "SRHistory" ("LocationId");

CREATE INDEX "IX_SRHistory_PriorityId" ON "SRHistory" ("PriorityId");

CREATE INDEX "IX_SRHistory_SrId" ON "SRHistory" ("SrId");

CREATE INDEX "IX_SRHistory_StateId" ON "SRHistory" ("StateId");

CREATE UNIQUE INDEX "IX_SRHistory_SyncId" ON "SRHistory" ("SyncId");

CREATE INDEX "IX_SRHistoryChoice_AttributeId_ValueId" ON "SRHistoryChoice" ("AttributeId", "ValueId");

CREATE INDEX "IX_SRHistoryChoice_HistoryId_AttributeId" ON "SRHistoryChoice" ("HistoryId", "AttributeId");

CREATE UNIQUE INDEX "IX_SRHistoryChoice_SyncId" ON "SRHistoryChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_SRHistoryChoice_Uuid" ON "SRHistoryChoice" ("Uuid");

CREATE INDEX "IX_SRHistoryChoice_ValueId" ON "SRHistoryChoice" ("ValueId");

CREATE INDEX "IX_SRHistoryDatetime_AttributeId_Value" ON "SRHistoryDatetime" ("AttributeId", "Value");

CREATE INDEX "IX_SRHistoryDatetime_HistoryId_AttributeId" ON "SRHistoryDatetime" ("HistoryId", "AttributeId");

CREATE UNIQUE INDEX "IX_SRHistoryDatetime_SyncId" ON "SRHistoryDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_SRHistoryDatetime_Uuid" ON "SRHistoryDatetime" ("Uuid");

CREATE INDEX "IX_SRHistoryDouble_AttributeId_Value" ON "SRHistoryDouble" ("AttributeId", "Value");

CREATE INDEX "IX_SRHistoryDouble_HistoryId_AttributeId" ON "SRHistoryDouble" ("HistoryId", "AttributeId");

CREATE UNIQUE INDEX "IX_SRHistoryDouble_SyncId" ON "SRHistoryDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_SRHistoryDouble_Uuid" ON "SRHistoryDouble" ("Uuid");

CREATE INDEX "IX_SRHistoryLong_AttributeId_Value" ON "SRHistoryLong" ("AttributeId", "Value");

CREATE INDEX "IX_SRHistoryLong_HistoryId_AttributeId" ON "SRHistoryLong" ("HistoryId", "AttributeId");

CREATE UNIQUE INDEX "IX_SRHistoryLong_SyncId" ON "SRHistoryLong" ("SyncId");

CREATE UNIQUE INDEX "IX_SRHistoryLong_Uuid" ON "SRHistoryLong" ("Uuid");

CREATE INDEX "IX_SRHistoryString_AttributeId" ON "SRHistoryString" ("AttributeId");

CREATE INDEX "IX_SRHistoryString_HistoryId_AttributeId" ON "SRHistoryString" ("HistoryId", "AttributeId");

CREATE UNIQUE INDEX "IX_SRHistoryString_SyncId" ON "SRHistoryString" ("SyncId");

CREATE UNIQUE INDEX "IX_SRHistoryString_Uuid" ON "SRHistoryString" ("Uuid");

CREATE INDEX "IX_SRInitialSymptom_InitialDeviceIssueId" ON "SRInitialSymptom" ("InitialDeviceIssueId");

CREATE UNIQUE INDEX "IX_SRInitialSymptom_SrId_InitialDeviceIssueId_SymptomId" ON "SRInitialSymptom" ("SrId", "InitialDeviceIssueId", "SymptomId");

CREATE INDEX "IX_SRInitialSymptom_SymptomId" ON "SRInitialSymptom" ("SymptomId");

CREATE UNIQUE INDEX "IX_SRInitialSymptom_SyncId" ON "SRInitialSymptom" ("SyncId");

CREATE UNIQUE INDEX "IX_SRInitialSymptom_Uuid" ON "SRInitialSymptom" ("Uuid");

CREATE INDEX "IX_SRLink_FromId" ON "SRLink" ("FromId");

CREATE UNIQUE INDEX "IX_SRLink_SyncId" ON "SRLink" ("SyncId");

CREATE INDEX "IX_SRLink_ToId" ON "SRLink" ("ToId");

CREATE INDEX "IX_SRLink_TypeId" ON "SRLink" ("TypeId");

CREATE INDEX "IX_SRLinkType_CreatedById" ON "SRLinkType" ("CreatedById");

CREATE UNIQUE INDEX "IX_SRLinkType_Name" ON "SRLinkType" ("Name");

CREATE UNIQUE INDEX "IX_SRLinkType_SyncId" ON "SRLinkType" ("SyncId");

CREATE INDEX "IX_SRLinkType_UpdatedById" ON "SRLinkType" ("UpdatedById");

CREATE UNIQUE INDEX "IX_SRLinkType_Uuid" ON "SRLinkType" ("Uuid");

CREATE INDEX "IX_SRRule_ContractId" ON "SRRule" ("ContractId");

CREATE INDEX "IX_SRRule_CreatedById" ON "SRRule" ("CreatedById");

CREATE INDEX "IX_SRRule_GroupingLocationTypeId" ON "SRRule" ("GroupingLocationTypeId");

CREATE INDEX "IX_SRRule_PriorityId" ON "SRRule" ("PriorityId");

CREATE INDEX "IX_SRRule_SrCategoryId" ON "SRRule" ("SrCategoryId");

CREATE UNIQUE INDEX "IX_SRRule_SyncId" ON "SRRule" ("SyncId");

CREATE INDEX "IX_SRRule_UpdatedById" ON "SRRule" ("UpdatedById");

CREATE UNIQUE INDEX "IX_SRStateMachineLink_CategoryId_ContractId" ON "SRStateMachineLink" ("CategoryId", "ContractId");

CREATE INDEX "IX_SRStateMachineLink_ContractId" ON "SRStateMachineLink" ("ContractId");

CREATE INDEX "IX_SRStateMachineLink_MachineId" ON "SRStateMachineLink" ("MachineId");

CREATE UNIQUE INDEX "IX_SRStateMachineLink_SyncId" ON "SRStateMachineLink" ("SyncId");

CREATE INDEX "IX_SRSubscription_CreatedById" ON "SRSubscription" ("CreatedById");

CREATE INDEX "IX_SRSubscription_SrId" ON "SRSubscription" ("SrId");

CREATE UNIQUE INDEX "IX_SRSubscription_SyncId" ON "SRSubscription" ("SyncId");

CREATE INDEX "IX_SRSubscriptionAtRiskMetric_MetricId" ON "SRSubscriptionAtRiskMetric" ("MetricId");

CREATE UNIQUE INDEX "IX_SRSubscriptionAtRiskMetric_SubscriptionId_MetricId" ON "SRSubscriptionAtRiskMetric" ("SubscriptionId", "MetricId");

CREATE UNIQUE INDEX "IX_SRSubscriptionAtRiskMetric_SyncId" ON "SRSubscriptionAtRiskMetric" ("SyncId");

CREATE INDEX "IX_SRSubscriptionContract_ContractId" ON "SRSubscriptionContract" ("ContractId");

CREATE UNIQUE INDEX "IX_SRSubscriptionContract_SubscriptionId_ContractId" ON "SRSubscriptionContract" ("SubscriptionId", "ContractId");

CREATE UNIQUE INDEX "IX_SRSubscriptionContract_SyncId" ON "SRSubscriptionContract" ("SyncId");

CREATE INDEX "IX_SRSubscriptionDevice_DeviceId" ON "SRSubscriptionDevice" ("DeviceId");

CREATE UNIQUE INDEX "IX_SRSubscriptionDevice_SubscriptionId_DeviceId" ON "SRSubscriptionDevice" ("SubscriptionId", "DeviceId");

CREATE UNIQUE INDEX "IX_SRSubscriptionDevice_SyncId" ON "SRSubscriptionDevice" ("SyncId");

CREATE INDEX "IX_SRSubscriptionDeviceType_DeviceTypeId" ON "SRSubscriptionDeviceType" ("DeviceTypeId");

CREATE UNIQUE INDEX "IX_SRSubscriptionDeviceType_SubscriptionId_DeviceTypeId" ON "SRSubscriptionDeviceType" ("SubscriptionId", "DeviceTypeId");

CREATE UNIQUE INDEX "IX_SRSubscriptionDeviceType_SyncId" ON "SRSubscriptionDeviceType" ("SyncId");

CREATE UNIQUE INDEX "IX_SRSubscriptionEvent_SubscriptionId_EventType" ON "SRSubscriptionEvent" ("SubscriptionId", "EventType");

CREATE UNIQUE INDEX "IX_SRSubscriptionEvent_SyncId" ON "SRSubscriptionEvent" ("SyncId");

CREATE INDEX "IX_SRSubscriptionInvoiceState_StateId" ON "SRSubscriptionInvoiceState" ("StateId");

CREATE UNIQUE INDEX "IX_SRSubscriptionInvoiceState_SubscriptionId_StateId" ON "SRSubscriptionInvoiceState" ("SubscriptionId", "StateId");

CREATE UNIQUE INDEX "IX_SRSubscriptionInvoiceState_SyncId" ON "SRSubscriptionInvoiceState" ("SyncId");

CREATE INDEX "IX_SRSubscriptionInvoiceStateReason_ReasonId" ON "SRSubscriptionInvoiceStateReason" ("ReasonId");

CREATE INDEX "IX_SRSubscriptionInvoiceStateReason_SubscriptionId" ON "SRSubscriptionInvoiceStateReason" ("SubscriptionId");

CREATE UNIQUE INDEX "IX_SRSubscriptionInvoiceStateReason_SyncId" ON "SRSubscriptionInvoiceStateReason" ("SyncId");

CREATE INDEX "IX_SRSubscriptionLocation_LocationId" ON "SRSubscriptionLocation" ("LocationId");

CREATE UNIQUE INDEX "IX_SRSubscriptionLocation_SubscriptionId_LocationId" ON "SRSubscriptionLocation" ("SubscriptionId", "LocationId");

CREATE UNIQUE INDEX "IX_SRSubscriptionLocation_SyncId" ON "SRSubscriptionLocation" ("SyncId");

CREATE INDEX "IX_SRSubscriptionMobile_PersonId" ON "SRSubscriptionMobile" ("PersonId");

CREATE UNIQUE INDEX "IX_SRSubscriptionMobile_SrId_PersonId" ON "SRSubscriptionMobile" ("SrId", "PersonId");

CREATE UNIQUE INDEX "IX_SRSubscriptionMobile_SyncId" ON "SRSubscriptionMobile" ("SyncId");

CREATE INDEX "IX_SRSubscriptionPastDueMetric_MetricId" ON "SRSubscriptionPastDueMetric" ("MetricId");

CREATE UNIQUE INDEX "IX_SRSubscriptionPastDueMetric_SubscriptionId_MetricId" ON "SRSubscriptionPastDueMetric" ("SubscriptionId", "MetricId");

CREATE UNIQUE INDEX "IX_SRSubscriptionPastDueMetric_SyncId" ON "SRSubscriptionPastDueMetric" ("SyncId");

CREATE INDEX "IX_SRSubscriptionPerson_PersonId" ON "SRSubscriptionPerson" ("PersonId");

CREATE UNIQUE INDEX "IX_SRSubscriptionPerson_SubscriptionId_PersonId" ON "SRSubscriptionPerson" ("SubscriptionId", "PersonId");

CREATE UNIQUE INDEX "IX_SRSubscriptionPerson_SyncId" ON "SRSubscriptionPerson" ("SyncId");

CREATE UNIQUE INDEX "IX_SRSubscriptionPriority_SubscriptionId_PriorityEnum" ON "SRSubscriptionPriority" ("SubscriptionId", "PriorityEnum");

CREATE UNIQUE INDEX "IX_SRSubscriptionPriority_SyncId" ON "SRSubscriptionPriority" ("SyncId");

CREATE INDEX "IX_SRSubscriptionSRCategory_CategoryId" ON "SRSubscriptionSRCategory" ("CategoryId");

CREATE UNIQUE INDEX "IX_SRSubscriptionSRCategory_SubscriptionId_CategoryId" ON "SRSubscriptionSRCategory" ("SubscriptionId", "CategoryId");

CREATE UNIQUE INDEX "IX_SRSubscriptionSRCategory_SyncId" ON "SRSubscriptionSRCategory" ("SyncId");

CREATE INDEX "IX_SRSubscriptionSRState_StateId" ON "SRSubscriptionSRState" ("StateId");

CREATE UNIQUE INDEX "IX_SRSubscriptionSRState_SubscriptionId_StateId" ON "SRSubscriptionSRState" ("SubscriptionId", "StateId");

CREATE UNIQUE INDEX "IX_SRSubscriptionSRState_SyncId" ON "SRSubscriptionSRState" ("SyncId");

CREATE INDEX "IX_SRSubscriptionSRStateReason_ReasonId" ON "SRSubscriptionSRStateReason" ("ReasonId");

CREATE INDEX "IX_SRSubscriptionSRStateReason_SubscriptionId" ON "SRSubscriptionSRStateReason" ("SubscriptionId");

CREATE UNIQUE INDEX "IX_SRSubscriptionSRStateReason_SyncId" ON "SRSubscriptionSRStateReason" ("SyncId");

CREATE UNIQUE INDEX "IX_SRSubscriptionSymptom_SubscriptionId_SymptomId" ON "SRSubscriptionSymptom" ("SubscriptionId", "SymptomId");

CREATE INDEX "IX_SRSubscriptionSymptom_SymptomId" ON "SRSubscriptionSymptom" ("SymptomId");

CREATE UNIQUE INDEX "IX_SRSubscriptionSymptom_SyncId" ON "SRSubscriptionSymptom" ("SyncId");

CREATE INDEX "IX_SRSubscriptionWTState_StateId" ON "SRSubscriptionWTState" ("StateId");

CREATE UNIQUE INDEX "IX_SRSubscriptionWTState_SubscriptionId_StateId" ON "SRSubscriptionWTState" ("SubscriptionId", "StateId");

CREATE UNIQUE INDEX "IX_SRSubscriptionWTState_SyncId" ON "SRSubscriptionWTState" ("SyncId");

CREATE INDEX "IX_SRSubscriptionWTStateReason_ReasonId" ON "SRSubscriptionWTStateReason" ("ReasonId");

CREATE INDEX "IX_SRSubscriptionWTStateReason_SubscriptionId" ON "SRSubscriptionWTStateReason" ("SubscriptionId");

CREATE UNIQUE INDEX "IX_SRSubscriptionWTStateReason_SyncId" ON "SRSubscriptionWTStateReason" ("SyncId");

CREATE INDEX "IX_SRSymptom_DeviceIssueId" ON "SRSymptom" ("DeviceIssueId");

CREATE UNIQUE INDEX "IX_SRSymptom_SrId_DeviceIssueId_SymptomId" ON "SRSymptom" ("SrId", "DeviceIssueId", "SymptomId");

CREATE INDEX "IX_SRSymptom_SymptomId" ON "SRSymptom" ("SymptomId");

CREATE UNIQUE INDEX "IX_SRSymptom_SyncId" ON "SRSymptom" ("SyncId");

CREATE UNIQUE INDEX "IX_SRSymptom_Uuid" ON "SRSymptom" ("Uuid");

CREATE INDEX "IX_SRTaskRuleDevice_DeviceId" ON "SRTaskRuleDevice" ("DeviceId");

CREATE UNIQUE INDEX "IX_SRTaskRuleDevice_SrTaskRuleId_DeviceId" ON "SRTaskRuleDevice" ("SrTaskRuleId", "DeviceId");

CREATE UNIQUE INDEX "IX_SRTaskRuleDevice_SyncId" ON "SRTaskRuleDevice" ("SyncId");

CREATE UNIQUE INDEX "IX_SRTaskRuleDeviceTaskSetTemplate_SrTaskRuleDeviceId_TaskSetTemplateId" ON "SRTaskRuleDeviceTaskSetTemplate" ("SrTaskRuleDeviceId", "TaskSetTemplateId");

CREATE UNIQUE INDEX "IX_SRTaskRuleDeviceTaskSetTemplate_SyncId" ON "SRTaskRuleDeviceTaskSetTemplate" ("SyncId");

CREATE INDEX "IX_SRTaskRuleDeviceTaskSetTemplate_TaskSetTemplateId" ON "SRTaskRuleDeviceTaskSetTemplate" ("TaskSetTemplateId");

CREATE INDEX "IX_SRTaskRuleDeviceType_DeviceTypeId" ON "SRTaskRuleDeviceType" ("DeviceTypeId");

CREATE UNIQUE INDEX "IX_SRTaskRuleDeviceType_SrTaskRuleId_DeviceTypeId" ON "SRTaskRuleDeviceType" ("SrTaskRuleId", "DeviceTypeId");

CREATE UNIQUE INDEX "IX_SRTaskRuleDeviceType_SyncId" ON "SRTaskRuleDeviceType" ("SyncId");

CREATE UNIQUE INDEX "IX_SRTaskRuleDeviceTypeTaskSetTemplate_SrTaskRuleDeviceTypeId_TaskSetTemplateId" ON "SRTaskRuleDeviceTypeTaskSetTemplate" ("SrTaskRuleDeviceTypeId", "TaskSetTemplateId");

CREATE UNIQUE INDEX "IX_SRTaskRuleDeviceTypeTaskSetTemplate_SyncId" ON "SRTaskRuleDeviceTypeTaskSetTemplate" ("SyncId");

CREATE INDEX "IX_SRTaskRuleDeviceTypeTaskSetTemplate_TaskSetTemplateId" ON "SRTaskRuleDeviceTypeTaskSetTemplate" ("TaskSetTemplateId");

CREATE INDEX "IX_SRTaskRuleLocation_LocationId" ON "SRTaskRuleLocation" ("LocationId");

CREATE UNIQUE INDEX "IX_SRTaskRuleLocation_SrTaskRuleId_LocationId" ON "SRTaskRuleLocation" ("SrTaskRuleId", "LocationId");

CREATE UNIQUE INDEX "IX_SRTaskRuleLocation_SyncId" ON "SRTaskRuleLocation" ("SyncId");

CREATE INDEX "IX_SRTaskRuleSystem_DeviceId" ON "SRTaskRuleSystem" ("DeviceId");

CREATE UNIQUE INDEX "IX_SRTaskRuleSystem_SrTaskRuleId_DeviceId" ON "SRTaskRuleSystem" ("SrTaskRuleId", "DeviceId");

CREATE UNIQUE INDEX "IX_SRTaskRuleSystem_SyncId" ON "SRTaskRuleSystem" ("SyncId");

CREATE UNIQUE INDEX "IX_SRUpdateAssignee_SyncId" ON "SRUpdateAssignee" ("SyncId");

CREATE UNIQUE INDEX "IX_SRUpdateAssignee_UpdateId_UserId" ON "SRUpdateAssignee" ("UpdateId", "UserId");

CREATE INDEX "IX_SRUpdateAssignee_UserId" ON "SRUpdateAssignee" ("UserId");

CREATE UNIQUE INDEX "IX_SRUpdateAssignee_Uuid" ON "SRUpdateAssignee" ("Uuid");

CREATE UNIQUE INDEX "IX_StateReason_Name_StateId" ON "StateReason" ("Name", "StateId");

CREATE INDEX "IX_StateReason_StateId" ON "StateReason" ("StateId");

CREATE UNIQUE INDEX "IX_StateReason_SyncId" ON "StateReason" ("SyncId");

CREATE INDEX "IX_StateUpdateRecord_AssetId_StateId" ON "StateUpdateRecord" ("AssetId", "StateId");

CREATE INDEX "IX_StateUpdateRecord_DeviceId_StateId" ON "StateUpdateRecord" ("DeviceId", "StateId");

CREATE INDEX "IX_StateUpdateRecord_DTYPE" ON "StateUpdateRecord" ("DTYPE");

CREATE INDEX "IX_StateUpdateRecord_InvoiceId" ON "StateUpdateRecord" ("InvoiceId");

CREATE INDEX "IX_StateUpdateRecord_ReasonId" ON "StateUpdateRecord" ("ReasonId");

CREATE INDEX "IX_StateUpdateRecord_SrId" ON "StateUpdateRecord" ("SrId");

CREATE INDEX "IX_StateUpdateRecord_StateId" ON "StateUpdateRecord" ("StateId");

CREATE UNIQUE INDEX "IX_StateUpdateRecord_SyncId" ON "StateUpdateRecord" ("SyncId");

CREATE INDEX "IX_StateUpdateRecord_TransitionedFromId" ON "StateUpdateRecord" ("TransitionedFromId");

CREATE INDEX "IX_StateUpdateRecord_TransitionId" ON "StateUpdateRecord" ("TransitionId");

CREATE INDEX "IX_StateUpdateRecord_UndoneRecordId" ON "StateUpdateRecord" ("UndoneRecordId");

CREATE UNIQUE INDEX "IX_StateUpdateRecord_UpdateId" ON "StateUpdateRecord" ("UpdateId");

CREATE INDEX "IX_StateUpdateRecord_WtId" ON "StateUpdateRecord" ("WtId");

CREATE INDEX "IX_SupplyConditionCode_CreatedById" ON "SupplyConditionCode" ("CreatedById");

CREATE UNIQUE INDEX "IX_SupplyConditionCode_Name_Compliance" ON "SupplyConditionCode" ("Name", "Compliance");

CREATE UNIQUE INDEX "IX_SupplyConditionCode_SyncId" ON "SupplyConditionCode" ("SyncId");

CREATE INDEX "IX_SupplyConditionCode_Title" ON "SupplyConditionCode" ("Title");

CREATE INDEX "IX_SupplyConditionCode_UpdatedById" ON "SupplyConditionCode" ("UpdatedById");

CREATE UNIQUE INDEX "IX_SustainmentDeviceIdsToDelete_DeviceToDeleteSyncId" ON "SustainmentDeviceIdsToDelete" ("DeviceToDeleteSyncId");

CREATE UNIQUE INDEX "IX_SustainmentDeviceIdsToDelete_SyncId" ON "SustainmentDeviceIdsToDelete" ("SyncId");

CREATE INDEX "IX_Symptom_ApprovedById" ON "Symptom" ("ApprovedById");

CREATE INDEX "IX_Symptom_CreatedById" ON "Symptom" ("CreatedById");

CREATE UNIQUE INDEX "IX_Symptom_MaterializedPath_Path" ON "Symptom" ("MaterializedPath_Path");

CREATE INDEX "IX_Symptom_ParentId" ON "Symptom" ("ParentId");

CREATE UNIQUE INDEX "IX_Symptom_SyncId" ON "Symptom" ("SyncId");

CREATE INDEX "IX_Symptom_UpdatedById" ON "Symptom" ("UpdatedById");

CREATE UNIQUE INDEX "IX_Symptom_Uuid" ON "Symptom" ("Uuid");

CREATE INDEX "IX_SymptomOccurrences_ContractId" ON "SymptomOccurrences" ("ContractId");

CREATE INDEX "IX_SymptomOccurrences_DeviceTypeId" ON "SymptomOccurrences" ("DeviceTypeId");

CREATE UNIQUE INDEX "IX_SymptomOccurrences_SymptomId_ContractId_DeviceTypeId" ON "SymptomOccurrences" ("SymptomId", "ContractId", "DeviceTypeId");

CREATE UNIQUE INDEX "IX_SymptomOccurrences_SyncId" ON "SymptomOccurrences" ("SyncId");

CREATE INDEX "IX_Task_AssetId" ON "Task" ("AssetId");

CREATE INDEX "IX_Task_CertifiedById" ON "Task" ("CertifiedById");

CREATE INDEX "IX_Task_CompletedById" ON "Task" ("CompletedById");

CREATE INDEX "IX_Task_CreatedById" ON "Task" ("CreatedById");

CREATE INDEX "IX_Task_DeviceId" ON "Task" ("DeviceId");

CREATE INDEX "IX_Task_DTYPE" ON "Task" ("DTYPE");

CREATE INDEX "IX_Task_FollowupSrId" ON "Task" ("FollowupSrId");

CREATE INDEX "IX_Task_FormDataId" ON "Task" ("FormDataId");

CREATE INDEX "IX_Task_FormId" ON "Task" ("FormId");

CREATE INDEX "IX_Task_FormId_FormSavedDate" ON "Task" ("FormId", "FormSavedDate");

CREATE INDEX "IX_Task_FormImageId" ON "Task" ("FormImageId");

CREATE INDEX "IX_Task_FormSavedById" ON "Task" ("FormSavedById");

CREATE INDEX "IX_Task_ImmsTask_SrId" ON "Task" ("ImmsTask_SrId");

CREATE INDEX "IX_Task_LastCompletionUpdateId" ON "Task" ("LastCompletionUpdateId");

CREATE INDEX "IX_Task_LocationId" ON "Task" ("LocationId");

CREATE INDEX "IX_Task_RuleId" ON "Task" ("RuleId");

CREATE INDEX "IX_Task_SRFormTask_SrId" ON "Task" ("SRFormTask_SrId");

CREATE INDEX "IX_Task_StatusReasonId" ON "Task" ("StatusReasonId");

CREATE UNIQUE INDEX "IX_Task_SyncId" ON "Task" ("SyncId");

CREATE INDEX "IX_Task_TaskSetId" ON "Task" ("TaskSetId");

CREATE INDEX "IX_Task_TaskTemplateId" ON "Task" ("TaskTemplateId");

CREATE INDEX "IX_Task_UpdatedById" ON "Task" ("UpdatedById");

CREATE UNIQUE INDEX "IX_Task_Uuid" ON "Task" ("Uuid");

CREATE INDEX "IX_Task_WtId" ON "Task" ("WtId");

CREATE INDEX "IX_TaskSet_DTYPE" ON "TaskSet" ("DTYPE");

CREATE UNIQUE INDEX "IX_TaskSet_SyncId" ON "TaskSet" ("SyncId");

CREATE INDEX "IX_TaskSet_TaskSetTemplateId" ON "TaskSet" ("TaskSetTemplateId");

CREATE INDEX "IX_TaskSetEntityStateLink_ScopeStateId" ON "TaskSetEntityStateLink" ("ScopeStateId");

CREATE UNIQUE INDEX "IX_TaskSetEntityStateLink_SyncId" ON "TaskSetEntityStateLink" ("SyncId");

CREATE UNIQUE INDEX "IX_TaskSetEntityStateLink_TaskSetTemplateId_ScopeStateId" ON "TaskSetEntityStateLink" ("TaskSetTemplateId", "ScopeStateId");

CREATE UNIQUE INDEX "IX_TaskSetEntityStateTaskTemplateLink_SyncId" ON "TaskSetEntityStateTaskTemplateLink" ("SyncId");

CREATE UNIQUE INDEX "IX_TaskSetEntityStateTaskTemplateLink_TaskSetEntityStateId_TaskTemplateId" ON "TaskSetEntityStateTaskTemplateLink" ("TaskSetEntityStateId", "TaskTemplateId");

CREATE INDEX "IX_TaskSetEntityStateTaskTemplateLink_TaskTemplateId" ON "TaskSetEntityStateTaskTemplateLink" ("TaskTemplateId");

CREATE INDEX "IX_TaskSetTemplate_ContractId" ON "TaskSetTemplate" ("ContractId");

CREATE INDEX "IX_TaskSetTemplate_CreatedById" ON "TaskSetTemplate" ("CreatedById");

CREATE INDEX "IX_TaskSetTemplate_DTYPE" ON "TaskSetTemplate" ("DTYPE");

CREATE INDEX "IX_TaskSetTemplate_SourceId" ON "TaskSetTemplate" ("SourceId");

CREATE INDEX "IX_TaskSetTemplate_StateMachineId" ON "TaskSetTemplate" ("StateMachineId");

CREATE UNIQUE INDEX "IX_TaskSetTemplate_SyncId" ON "TaskSetTemplate" ("SyncId");

CREATE INDEX "IX_TaskSetTemplate_UpdatedById" ON "TaskSetTemplate" ("UpdatedById");

CREATE INDEX "IX_TaskSetTemplateAttributeChoice_AttributeChoiceId" ON "TaskSetTemplateAttributeChoice" ("AttributeChoiceId");

CREATE UNIQUE INDEX "IX_TaskSetTemplateAttributeChoice_SyncId" ON "TaskSetTemplateAttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_TaskSetTemplateAttributeChoice_TaskSetTemplateId_AttributeChoiceId" ON "TaskSetTemplateAttributeChoice" ("TaskSetTemplateId", "AttributeChoiceId");

CREATE INDEX "IX_TaskSetTemplateNoValueAttribute_AttributeId" ON "TaskSetTemplateNoValueAttribute" ("AttributeId");

CREATE INDEX "IX_TaskSetTemplateNoValueAttribute_TaskSetTemplateId" ON "TaskSetTemplateNoValueAttribute" ("TaskSetTemplateId");

CREATE INDEX "IX_TaskStatusReason_CreatedById" ON "TaskStatusReason" ("CreatedById");

CREATE UNIQUE INDEX "IX_TaskStatusReason_Name" ON "TaskStatusReason" ("Name");

CREATE UNIQUE INDEX "IX_TaskStatusReason_SyncId" ON "TaskStatusReason" ("SyncId");

CREATE INDEX "IX_TaskStatusReason_UpdatedById" ON "TaskStatusReason" ("UpdatedById");

CREATE INDEX "IX_TaskTemplate_ContractId" ON "TaskTemplate" ("ContractId");

CREATE INDEX "IX_TaskTemplate_CreatedById" ON "TaskTemplate" ("CreatedById");

CREATE INDEX "IX_TaskTemplate_DTYPE" ON "TaskTemplate" ("DTYPE");

CREATE INDEX "IX_TaskTemplate_FormId" ON "TaskTemplate" ("FormId");

CREATE INDEX "IX_TaskTemplate_PermissionId" ON "TaskTemplate" ("PermissionId");

CREATE UNIQUE INDEX "IX_TaskTemplate_SyncId" ON "TaskTemplate" ("SyncId");

CREATE INDEX "IX_TaskTemplate_TypeId" ON "TaskTemplate" ("TypeId");

CREATE UNIQUE INDEX "IX_TaskTemplate_TypeId_ContractId" ON "TaskTemplate" ("TypeId", "ContractId");

CREATE INDEX "IX_TaskTemplate_UpdatedById" ON "TaskTemplate" ("UpdatedById");

CREATE INDEX "IX_TaskTemplateAttributeChoice_AttributeChoiceId" ON "TaskTemplateAttributeChoice" ("AttributeChoiceId");

CREATE UNIQUE INDEX "IX_TaskTemplateAttributeChoice_SyncId" ON "TaskTemplateAttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_TaskTemplateAttributeChoice_TaskTemplateId_AttributeChoiceId" ON "TaskTemplateAttributeChoice" ("TaskTemplateId", "AttributeChoiceId");

CREATE INDEX "IX_TaskTemplateEavInclude_AttributeId" ON "TaskTemplateEavInclude" ("AttributeId");

CREATE UNIQUE INDEX "IX_TaskTemplateEavInclude_SyncId" ON "TaskTemplateEavInclude" ("SyncId");

CREATE UNIQUE INDEX "IX_TaskTemplateEavInclude_TaskTemplateId_AttributeId" ON "TaskTemplateEavInclude" ("TaskTemplateId", "AttributeId");

CREATE INDEX "IX_TaskTemplateNoValueAttribute_AttributeId" ON "TaskTemplateNoValueAttribute" ("AttributeId");

CREATE INDEX "IX_TaskTemplateNoValueAttribute_TaskTemplateId" ON "TaskTemplateNoValueAttribute" ("TaskTemplateId");

CREATE INDEX "IX_TaskTemplateType_CreatedById" ON "TaskTemplateType" ("CreatedById");

CREATE UNIQUE INDEX "IX_TaskTemplateType_Name" ON "TaskTemplateType" ("Name");

CREATE UNIQUE INDEX "IX_TaskTemplateType_SyncId" ON "TaskTemplateType" ("SyncId");

CREATE INDEX "IX_TaskTemplateType_UpdatedById" ON "TaskTemplateType" ("UpdatedById");

CREATE UNIQUE INDEX "IX_TaskToTaskTemplatePrecondition_LinkId_PrecedingTaskTemplateId" ON "TaskToTaskTemplatePrecondition" ("LinkId", "PrecedingTaskTemplateId");

CREATE INDEX "IX_TaskToTaskTemplatePrecondition_PrecedingTaskTemplateId" ON "TaskToTaskTemplatePrecondition" ("PrecedingTaskTemplateId");

CREATE UNIQUE INDEX "IX_TaskToTaskTemplatePrecondition_SyncId" ON "TaskToTaskTemplatePrecondition" ("SyncId");

CREATE UNIQUE INDEX "IX_TaskWT_SyncId" ON "TaskWT" ("SyncId");

CREATE UNIQUE INDEX "IX_TaskWT_TaskId_WtId" ON "TaskWT" ("TaskId", "WtId");

CREATE INDEX "IX_TaskWT_WtId" ON "TaskWT" ("WtId");

CREATE UNIQUE INDEX "IX_UnavailableBlockCategory_SyncId" ON "UnavailableBlockCategory" ("SyncId");

CREATE INDEX "IX_UnavailableScheduleBlock_AssigneeId" ON "UnavailableScheduleBlock" ("AssigneeId");

CREATE INDEX "IX_UnavailableScheduleBlock_CategoryId" ON "UnavailableScheduleBlock" ("CategoryId");

CREATE INDEX "IX_UnavailableScheduleBlock_CreatedById" ON "UnavailableScheduleBlock" ("CreatedById");

CREATE UNIQUE INDEX "IX_UnavailableScheduleBlock_SyncId" ON "UnavailableScheduleBlock" ("SyncId");

CREATE INDEX "IX_UnavailableScheduleBlock_UpdatedById" ON "UnavailableScheduleBlock" ("UpdatedById");

CREATE INDEX "IX_UpdateFile_MetaDataId" ON "UpdateFile" ("MetaDataId");

CREATE UNIQUE INDEX "IX_UpdateFile_SyncId" ON "UpdateFile" ("SyncId");

CREATE INDEX "IX_UpdateFile_UpdateId" ON "UpdateFile" ("UpdateId");

CREATE UNIQUE INDEX "IX_UpdateFile_Uuid" ON "UpdateFile" ("Uuid");

CREATE UNIQUE INDEX "IX_UpdateFileThumbnail_FileMetaDataId_ThumbnailForId" ON "UpdateFileThumbnail" ("FileMetaDataId", "ThumbnailForId");

CREATE UNIQUE INDEX "IX_UpdateFileThumbnail_SyncId" ON "UpdateFileThumbnail" ("SyncId");

CREATE UNIQUE INDEX "IX_UpdateFileThumbnail_ThumbnailForId_Width_Height" ON "UpdateFileThumbnail" ("ThumbnailForId", "Width", "Height");

CREATE UNIQUE INDEX "IX_UserPermission_SyncId" ON "UserPermission" ("SyncId");

CREATE UNIQUE INDEX "IX_UserPermission_UserId_Entity_Mode" ON "UserPermission" ("UserId", "Entity", "Mode");

CREATE INDEX "IX_UserPermissionContract_ContractId" ON "UserPermissionContract" ("ContractId");

CREATE UNIQUE INDEX "IX_UserPermissionContract_SyncId" ON "UserPermissionContract" ("SyncId");

CREATE UNIQUE INDEX "IX_UserPermissionContract_UserPermissionId_ContractId" ON "UserPermissionContract" ("UserPermissionId", "ContractId");

CREATE INDEX "IX_UserRole_ContainerId" ON "UserRole" ("ContainerId");

CREATE INDEX "IX_UserRole_RoleId" ON "UserRole" ("RoleId");

CREATE UNIQUE INDEX "IX_UserRole_SyncId" ON "UserRole" ("SyncId");

CREATE UNIQUE INDEX "IX_UserRole_UserId_RoleId" ON "UserRole" ("UserId", "RoleId");

CREATE UNIQUE INDEX "IX_ValueRange_OwnerSyncId" ON "ValueRange" ("OwnerSyncId");

CREATE UNIQUE INDEX "IX_ValueRange_SyncId" ON "ValueRange" ("SyncId");

CREATE INDEX "IX_ValueRangeAttributeChoice_ChoiceId" ON "ValueRangeAttributeChoice" ("ChoiceId");

CREATE UNIQUE INDEX "IX_ValueRangeAttributeChoice_SyncId" ON "ValueRangeAttributeChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_ValueRangeAttributeChoice_ValueRangeId_ChoiceId" ON "ValueRangeAttributeChoice" ("ValueRangeId", "ChoiceId");

CREATE UNIQUE INDEX "IX_WorkCalendar_SyncId" ON "WorkCalendar" ("SyncId");

CREATE INDEX "IX_WorkForm_CreatedById" ON "WorkForm" ("CreatedById");

CREATE UNIQUE INDEX "IX_WorkForm_CurrentId" ON "WorkForm" ("CurrentId");

CREATE INDEX "IX_WorkForm_Name" ON "WorkForm" ("Name");

CREATE UNIQUE INDEX "IX_WorkForm_SyncId" ON "WorkForm" ("SyncId");

CREATE INDEX "IX_WorkForm_UpdatedById" ON "WorkForm" ("UpdatedById");

CREATE INDEX "IX_WorkFormAttribute_AttributeId" ON "WorkFormAttribute" ("AttributeId");

CREATE INDEX "IX_WorkFormAttribute_ChoiceDefaultValueId" ON "WorkFormAttribute" ("ChoiceDefaultValueId");

CREATE INDEX "IX_WorkFormAttribute_DefaultFileId" ON "WorkFormAttribute" ("DefaultFileId");

CREATE INDEX "IX_WorkFormAttribute_PassConditionId" ON "WorkFormAttribute" ("PassConditionId");

CREATE INDEX "IX_WorkFormAttribute_SectionId" ON "WorkFormAttribute" ("SectionId");

CREATE UNIQUE INDEX "IX_WorkFormAttribute_SyncId" ON "WorkFormAttribute" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormAttribute_Uuid" ON "WorkFormAttribute" ("Uuid");

CREATE INDEX "IX_WorkFormCategory_CreatedById" ON "WorkFormCategory" ("CreatedById");

CREATE UNIQUE INDEX "IX_WorkFormCategory_Name" ON "WorkFormCategory" ("Name");

CREATE UNIQUE INDEX "IX_WorkFormCategory_SyncId" ON "WorkFormCategory" ("SyncId");

CREATE INDEX "IX_WorkFormCategory_UpdatedById" ON "WorkFormCategory" ("UpdatedById");

CREATE INDEX "IX_WorkFormCategoryLink_CategoryId" ON "WorkFormCategoryLink" ("CategoryId");

CREATE UNIQUE INDEX "IX_WorkFormCategoryLink_FormId_CategoryId" ON "WorkFormCategoryLink" ("FormId", "CategoryId");

CREATE UNIQUE INDEX "IX_WorkFormCategoryLink_SyncId" ON "WorkFormCategoryLink" ("SyncId");

CREATE INDEX "IX_WorkFormData_CreatedById" ON "WorkFormData" ("CreatedById");

CREATE INDEX "IX_WorkFormData_DeviceId" ON "WorkFormData" ("DeviceId");

CREATE INDEX "IX_WorkFormData_DTYPE" ON "WorkFormData" ("DTYPE");

CREATE INDEX "IX_WorkFormData_FileId" ON "WorkFormData" ("FileId");

CREATE INDEX "IX_WorkFormData_RevisionId" ON "WorkFormData" ("RevisionId");

CREATE INDEX "IX_WorkFormData_SrId" ON "WorkFormData" ("SrId");

CREATE UNIQUE INDEX "IX_WorkFormData_SyncId" ON "WorkFormData" ("SyncId");

CREATE INDEX "IX_WorkFormData_TaskId" ON "WorkFormData" ("TaskId");

CREATE UNIQUE INDEX "IX_WorkFormData_Uuid" ON "WorkFormData" ("Uuid");

CREATE INDEX "IX_WorkFormData_WtId" ON "WorkFormData" ("WtId");

CREATE UNIQUE INDEX "IX_WorkFormDataChoice_SnapshotId_ValueId" ON "WorkFormDataChoice" ("SnapshotId", "ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataChoice_SyncId" ON "WorkFormDataChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormDataChoice_Uuid" ON "WorkFormDataChoice" ("Uuid");

CREATE INDEX "IX_WorkFormDataChoice_ValueId" ON "WorkFormDataChoice" ("ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataDatetime_SnapshotId_ValueId" ON "WorkFormDataDatetime" ("SnapshotId", "ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataDatetime_SyncId" ON "WorkFormDataDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormDataDatetime_Uuid" ON "WorkFormDataDatetime" ("Uuid");

CREATE INDEX "IX_WorkFormDataDatetime_ValueId" ON "WorkFormDataDatetime" ("ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataDouble_SnapshotId_ValueId" ON "WorkFormDataDouble" ("SnapshotId", "ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataDouble_SyncId" ON "WorkFormDataDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormDataDouble_Uuid" ON "WorkFormDataDouble" ("Uuid");

CREATE INDEX "IX_WorkFormDataDouble_ValueId" ON "WorkFormDataDouble" ("ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataFile_SnapshotId_ValueId" ON "WorkFormDataFile" ("SnapshotId", "ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataFile_SyncId" ON "WorkFormDataFile" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormDataFile_Uuid" ON "WorkFormDataFile" ("Uuid");

CREATE INDEX "IX_WorkFormDataFile_ValueId" ON "WorkFormDataFile" ("ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataLong_SnapshotId_ValueId" ON "WorkFormDataLong" ("SnapshotId", "ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataLong_SyncId" ON "WorkFormDataLong" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormDataLong_Uuid" ON "WorkFormDataLong" ("Uuid");

CREATE INDEX "IX_WorkFormDataLong_ValueId" ON "WorkFormDataLong" ("ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataString_SnapshotId_ValueId" ON "WorkFormDataString" ("SnapshotId", "ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDataString_SyncId" ON "WorkFormDataString" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormDataString_Uuid" ON "WorkFormDataString" ("Uuid");

CREATE INDEX "IX_WorkFormDataString_ValueId" ON "WorkFormDataString" ("ValueId");

CREATE UNIQUE INDEX "IX_WorkFormDeviceType_DeviceTypeId_WorkFormId" ON "WorkFormDeviceType" ("DeviceTypeId", "WorkFormId");

CREATE UNIQUE INDEX "IX_WorkFormDeviceType_SyncId" ON "WorkFormDeviceType" ("SyncId");

CREATE INDEX "IX_WorkFormDeviceType_WorkFormId" ON "WorkFormDeviceType" ("WorkFormId");

CREATE INDEX "IX_WorkFormImage_CreatedById" ON "WorkFormImage" ("CreatedById");

CREATE INDEX "IX_WorkFormImage_FileId" ON "WorkFormImage" ("FileId");

CREATE INDEX "IX_WorkFormImage_RevisionId" ON "WorkFormImage" ("RevisionId");

CREATE UNIQUE INDEX "IX_WorkFormImage_SyncId" ON "WorkFormImage" ("SyncId");

CREATE INDEX "IX_WorkFormImage_UpdatedById" ON "WorkFormImage" ("UpdatedById");

CREATE INDEX "IX_WorkFormRevision_DTYPE" ON "WorkFormRevision" ("DTYPE");

CREATE INDEX "IX_WorkFormRevision_FileMetaDataId" ON "WorkFormRevision" ("FileMetaDataId");

CREATE UNIQUE INDEX "IX_WorkFormRevision_FormId_Revision" ON "WorkFormRevision" ("FormId", "Revision");

CREATE UNIQUE INDEX "IX_WorkFormRevision_SyncId" ON "WorkFormRevision" ("SyncId");

CREATE INDEX "IX_WorkFormSection_ParentSectionId" ON "WorkFormSection" ("ParentSectionId");

CREATE INDEX "IX_WorkFormSection_RevisionId" ON "WorkFormSection" ("RevisionId");

CREATE UNIQUE INDEX "IX_WorkFormSection_SyncId" ON "WorkFormSection" ("SyncId");

CREATE INDEX "IX_WorkFormSectionCondition_AttributeId" ON "WorkFormSectionCondition" ("AttributeId");

CREATE UNIQUE INDEX "IX_WorkFormSectionCondition_SectionId" ON "WorkFormSectionCondition" ("SectionId");

CREATE UNIQUE INDEX "IX_WorkFormSectionCondition_SyncId" ON "WorkFormSectionCondition" ("SyncId");

CREATE INDEX "IX_WorkFormSectionConditionChoice_ChoiceId" ON "WorkFormSectionConditionChoice" ("ChoiceId");

CREATE INDEX "IX_WorkFormSectionConditionChoice_ConditionId" ON "WorkFormSectionConditionChoice" ("ConditionId");

CREATE UNIQUE INDEX "IX_WorkFormSectionConditionChoice_SyncId" ON "WorkFormSectionConditionChoice" ("SyncId");

CREATE INDEX "IX_WorkFormSectionDeviceType_DeviceTypeId" ON "WorkFormSectionDeviceType" ("DeviceTypeId");

CREATE UNIQUE INDEX "IX_WorkFormSectionDeviceType_SectionId_DeviceTypeId" ON "WorkFormSectionDeviceType" ("SectionId", "DeviceTypeId");

CREATE UNIQUE INDEX "IX_WorkFormSectionDeviceType_SyncId" ON "WorkFormSectionDeviceType" ("SyncId");

CREATE INDEX "IX_WorkFormValueChoice_AttributeId_ValueId" ON "WorkFormValueChoice" ("AttributeId", "ValueId");

CREATE INDEX "IX_WorkFormValueChoice_FormDataId" ON "WorkFormValueChoice" ("FormDataId");

CREATE UNIQUE INDEX "IX_WorkFormValueChoice_SyncId" ON "WorkFormValueChoice" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormValueChoice_Uuid" ON "WorkFormValueChoice" ("Uuid");

CREATE INDEX "IX_WorkFormValueChoice_ValueId" ON "WorkFormValueChoice" ("ValueId");

CREATE INDEX "IX_WorkFormValueDatetime_AttributeId_Value" ON "WorkFormValueDatetime" ("AttributeId", "Value");

CREATE INDEX "IX_WorkFormValueDatetime_FormDataId" ON "WorkFormValueDatetime" ("FormDataId");

CREATE UNIQUE INDEX "IX_WorkFormValueDatetime_SyncId" ON "WorkFormValueDatetime" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormValueDatetime_Uuid" ON "WorkFormValueDatetime" ("Uuid");

CREATE INDEX "IX_WorkFormValueDouble_AttributeId_Value" ON "WorkFormValueDouble" ("AttributeId", "Value");

CREATE INDEX "IX_WorkFormValueDouble_FormDataId" ON "WorkFormValueDouble" ("FormDataId");

CREATE UNIQUE INDEX "IX_WorkFormValueDouble_SyncId" ON "WorkFormValueDouble" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormValueDouble_Uuid" ON "WorkFormValueDouble" ("Uuid");

CREATE INDEX "IX_WorkFormValueLong_AttributeId_Value" ON "WorkFormValueLong" ("AttributeId", "Value");

CREATE INDEX "IX_WorkFormValueLong_FormDataId" ON "WorkFormValueLong" ("FormDataId");

CREATE UNIQUE INDEX "IX_WorkFormValueLong_SyncId" ON "WorkFormValueLong" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormValueLong_Uuid" ON "WorkFormValueLong" ("Uuid");

CREATE INDEX "IX_WorkFormValueString_AttributeId" ON "WorkFormValueString" ("AttributeId");

CREATE INDEX "IX_WorkFormValueString_FormDataId" ON "WorkFormValueString" ("FormDataId");

CREATE UNIQUE INDEX "IX_WorkFormValueString_SyncId" ON "WorkFormValueString" ("SyncId");

CREATE UNIQUE INDEX "IX_WorkFormValueString_Uuid" ON "WorkFormValueString" ("Uuid");

CREATE INDEX "IX_WorkProgressReport_CreatedById" ON "WorkProgressReport" ("CreatedById");

CREATE UNIQUE INDEX "IX_WorkProgressReport_DeviceId_StateId" ON "WorkProgressReport" ("DeviceId", "StateId");

CREATE INDEX "IX_WorkProgressReport_StateId" ON "WorkProgressReport" ("StateId");

CREATE UNIQUE INDEX "IX_WorkProgressReport_SyncId" ON "WorkProgressReport" ("SyncId");

CREATE INDEX "IX_WorkProgressReport_UpdatedById" ON "WorkProgressReport" ("UpdatedById");

CREATE INDEX "IX_WT_CategoryId" ON "WT" ("CategoryId");

CREATE INDEX "IX_WT_ContractId" ON "WT" ("ContractId");

CREATE INDEX "IX_WT_CreatedById" ON "WT" ("CreatedById");

CREATE UNIQUE INDEX "IX_WT_LastStateUpdateId" ON "WT" ("LastStateUpdateId");

CREATE UNIQUE INDEX "IX_WT_LastUpdateId" ON "WT" ("LastUpdateId");

CREATE INDEX "IX_WT_LeadId" ON "WT" ("LeadId");

CREATE INDEX "IX_WT_LocationId" ON "WT" ("LocationId");

CREATE UNIQUE INDEX "IX_WT_Number" ON "WT" ("Number");

CREATE INDEX "IX_WT_PmRuleId" ON "WT" ("PmRuleId");

CREATE INDEX "IX_WT_PriorityId" ON "WT" ("PriorityId");

CREATE INDEX "IX_WT_SrId" ON "WT" ("SrId");

CREATE INDEX "IX_WT_StateId" ON "WT" ("StateId");

CREATE UNIQUE INDEX "IX_WT_SyncId" ON "WT" ("SyncId");

CREATE INDEX "IX_WT_UpdatedById" ON "WT" ("UpdatedById");

CREATE UNIQUE INDEX "IX_WT_Uuid" ON "WT" ("Uuid");

CREATE UNIQUE INDEX "IX_WTAssignee_SyncId" ON "WTAssignee" ("SyncId");

CREATE INDEX "IX_WTAssignee_UserId" ON "WTAssignee" ("UserId");

CREATE UNIQUE INDEX "IX_WTAssignee_Uuid" ON "WTAssignee" ("Uuid");

CREATE UNIQUE INDEX "IX_WTAssignee_WtId_UserId" ON "WTAssignee" ("WtId", "UserId");

CREATE INDEX "IX_WTDeviceIssue_DeviceIssueId" ON "WTDeviceIssue" ("DeviceIssueId");

CREATE UNIQUE INDEX "IX_WTDeviceIssue_SyncId" ON "WTDeviceIssue" ("SyncId");

CREATE UNIQUE INDEX "IX_WTDeviceIssue_Uuid" ON "WTDeviceIssue" ("Uuid");

CREATE UNIQUE INDEX "IX_WTDeviceIssue_WtId_DeviceIssueId" ON "WTDeviceIssue" ("WtId", "DeviceIssueId");

CREATE UNIQUE INDEX "IX_WTStateMachineLink_CategoryId_ContractId" ON "WTStateMachineLink" ("CategoryId", "ContractId");

CREATE INDEX "IX_WTStateMachineLink_ContractId" ON "WTStateMachineLink" ("ContractId");

CREATE INDEX "IX_WTStateMachineLink_MachineId" ON "WTStateMachineLink" ("MachineId");

CREATE UNIQUE INDEX "IX_WTStateMachineLink_SyncId" ON "WTStateMachineLink" ("SyncId");

CREATE VIRTUAL TABLE "FTS_Asset" USING fts5("Name", "Tag", "SerialNum", "CostCode", "Job", content='Asset', content_rowid='Id');

CREATE TRIGGER "FTS_Asset_ai" AFTER INSERT ON "Asset" BEGIN
    INSERT INTO "FTS_Asset"(rowid, "Name", "Tag", "SerialNum", "CostCode", "Job") VALUES (new."Id", new."Name", new."Tag", new."SerialNum", new."CostCode", new."Job");
END;

CREATE TRIGGER "FTS_Asset_ad" AFTER DELETE ON "Asset" BEGIN
    INSERT INTO "FTS_Asset"("FTS_Asset", rowid, "Name", "Tag", "SerialNum", "CostCode", "Job") VALUES ('delete', old."Id", old."Name", old."Tag", old."SerialNum", old."CostCode", old."Job");
END;

CREATE TRIGGER "FTS_Asset_au" AFTER UPDATE ON "Asset" BEGIN
    INSERT INTO "FTS_Asset"("FTS_Asset", rowid, "Name", "Tag", "SerialNum", "CostCode", "Job") VALUES ('delete', old."Id", old."Name", old."Tag", old."SerialNum", old."CostCode", old."Job");
    INSERT INTO "FTS_Asset"(rowid, "Name", "Tag", "SerialNum", "CostCode", "Job") VALUES (new."Id", new."Name", new."Tag", new."SerialNum", new."CostCode", new."Job");
END;

CREATE VIRTUAL TABLE "FTS_AssetAttributeDouble" USING fts5("Value", content='AssetAttributeDouble', content_rowid='Id');

CREATE TRIGGER "FTS_AssetAttributeDouble_ai" AFTER INSERT ON "AssetAttributeDouble" BEGIN
    INSERT INTO "FTS_AssetAttributeDouble"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_AssetAttributeDouble_ad" AFTER DELETE ON "AssetAttributeDouble" BEGIN
    INSERT INTO "FTS_AssetAttributeDouble"("FTS_AssetAttributeDouble", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_AssetAttributeDouble_au" AFTER UPDATE ON "AssetAttributeDouble" BEGIN
    INSERT INTO "FTS_AssetAttributeDouble"("FTS_AssetAttributeDouble", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_AssetAttributeDouble"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_AssetAttributeLong" USING fts5("Value", content='AssetAttributeLong', content_rowid='Id');

CREATE TRIGGER "FTS_AssetAttributeLong_ai" AFTER INSERT ON "AssetAttributeLong" BEGIN
    INSERT INTO "FTS_AssetAttributeLong"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_AssetAttributeLong_ad" AFTER DELETE ON "AssetAttributeLong" BEGIN
    INSERT INTO "FTS_AssetAttributeLong"("FTS_AssetAttributeLong", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_AssetAttributeLong_au" AFTER UPDATE ON "AssetAttributeLong" BEGIN
    INSERT INTO "FTS_AssetAttributeLong"("FTS_AssetAttributeLong", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_AssetAttributeLong"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_AssetAttributeString" USING fts5("Value", content='AssetAttributeString', content_rowid='Id');

CREATE TRIGGER "FTS_AssetAttributeString_ai" AFTER INSERT ON "AssetAttributeString" BEGIN
    INSERT INTO "FTS_AssetAttributeString"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_AssetAttributeString_ad" AFTER DELETE ON "AssetAttributeString" BEGIN
    INSERT INTO "FTS_AssetAttributeString"("FTS_AssetAttributeString", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_AssetAttributeString_au" AFTER UPDATE ON "AssetAttributeString" BEGIN
    INSERT INTO "FTS_AssetAttributeString"("FTS_AssetAttributeString", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_AssetAttributeString"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_AssetModel" USING fts5("Name", "ClearName", content='AssetModel', content_rowid='Id');

CREATE TRIGGER "FTS_AssetModel_ai" AFTER INSERT ON "AssetModel" BEGIN
    INSERT INTO "FTS_AssetModel"(rowid, "Name", "ClearName") VALUES (new."Id", new."Name", new."ClearName");
END;

CREATE TRIGGER "FTS_AssetModel_ad" AFTER DELETE ON "AssetModel" BEGIN
    INSERT INTO "FTS_AssetModel"("FTS_AssetModel", rowid, "Name", "ClearName") VALUES ('delete', old."Id", old."Name", old."ClearName");
END;

CREATE TRIGGER "FTS_AssetModel_au" AFTER UPDATE ON "AssetModel" BEGIN
    INSERT INTO "FTS_AssetModel"("FTS_AssetModel", rowid, "Name", "ClearName") VALUES ('delete', old."Id", old."Name", old."ClearName");
    INSERT INTO "FTS_AssetModel"(rowid, "Name", "ClearName") VALUES (new."Id", new."Name", new."ClearName");
END;

CREATE VIRTUAL TABLE "FTS_AssetType" USING fts5("Name", content='AssetType', content_rowid='Id');

CREATE TRIGGER "FTS_AssetType_ai" AFTER INSERT ON "AssetType" BEGIN
    INSERT INTO "FTS_AssetType"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE TRIGGER "FTS_AssetType_ad" AFTER DELETE ON "AssetType" BEGIN
    INSERT INTO "FTS_AssetType"("FTS_AssetType", rowid, "Name") VALUES ('delete', old."Id", old."Name");
END;

CREATE TRIGGER "FTS_AssetType_au" AFTER UPDATE ON "AssetType" BEGIN
    INSERT INTO "FTS_AssetType"("FTS_AssetType", rowid, "Name") VALUES ('delete', old."Id", old."Name");
    INSERT INTO "FTS_AssetType"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE VIRTUAL TABLE "FTS_Device" USING fts5("Name", "DisplayName", "Description", "Uuid", content='Device', content_rowid='Id');

CREATE TRIGGER "FTS_Device_ai" AFTER INSERT ON "Device" BEGIN
    INSERT INTO "FTS_Device"(rowid, "Name", "DisplayName", "Description", "Uuid") VALUES (new."Id", new."Name", new."DisplayName", new."Description", new."Uuid");
END;

CREATE TRIGGER "FTS_Device_ad" AFTER DELETE ON "Device" BEGIN
    INSERT INTO "FTS_Device"("FTS_Device", rowid, "Name", "DisplayName", "Description", "Uuid") VALUES ('delete', old."Id", old."Name", old."DisplayName", old."Description", old."Uuid");
END;

CREATE TRIGGER "FTS_Device_au" AFTER UPDATE ON "Device" BEGIN
    INSERT INTO "FTS_Device"("FTS_Device", rowid, "Name", "DisplayName", "Description", "Uuid") VALUES ('delete', old."Id", old."Name", old."DisplayName", old."Description", old."Uuid");
    INSERT INTO "FTS_Device"(rowid, "Name", "DisplayName", "Description", "Uuid") VALUES (new."Id", new."Name", new."DisplayName", new."Description", new."Uuid");
END;

CREATE VIRTUAL TABLE "FTS_DeviceAttributeDouble" USING fts5("Value", content='DeviceAttributeDouble', content_rowid='Id');

CREATE TRIGGER "FTS_DeviceAttributeDouble_ai" AFTER INSERT ON "DeviceAttributeDouble" BEGIN
    INSERT INTO "FTS_DeviceAttributeDouble"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_DeviceAttributeDouble_ad" AFTER DELETE ON "DeviceAttributeDouble" BEGIN
    INSERT INTO "FTS_DeviceAttributeDouble"("FTS_DeviceAttributeDouble", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_DeviceAttributeDouble_au" AFTER UPDATE ON "DeviceAttributeDouble" BEGIN
    INSERT INTO "FTS_DeviceAttributeDouble"("FTS_DeviceAttributeDouble", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_DeviceAttributeDouble"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_DeviceAttributeLong" USING fts5("Value", content='DeviceAttributeLong', content_rowid='Id');

CREATE TRIGGER "FTS_DeviceAttributeLong_ai" AFTER INSERT ON "DeviceAttributeLong" BEGIN
    INSERT INTO "FTS_DeviceAttributeLong"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_DeviceAttributeLong_ad" AFTER DELETE ON "DeviceAttributeLong" BEGIN
    INSERT INTO "FTS_DeviceAttributeLong"("FTS_DeviceAttributeLong", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_DeviceAttributeLong_au" AFTER UPDATE ON "DeviceAttributeLong" BEGIN
    INSERT INTO "FTS_DeviceAttributeLong"("FTS_DeviceAttributeLong", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_DeviceAttributeLong"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_DeviceAttributeString" USING fts5("Value", content='DeviceAttributeString', content_rowid='Id');

CREATE TRIGGER "FTS_DeviceAttributeString_ai" AFTER INSERT ON "DeviceAttributeString" BEGIN
    INSERT INTO "FTS_DeviceAttributeString"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_DeviceAttributeString_ad" AFTER DELETE ON "DeviceAttributeString" BEGIN
    INSERT INTO "FTS_DeviceAttributeString"("FTS_DeviceAttributeString", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_DeviceAttributeString_au" AFTER UPDATE ON "DeviceAttributeString" BEGIN
    INSERT INTO "FTS_DeviceAttributeString"("FTS_DeviceAttributeString", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_DeviceAttributeString"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_DeviceType" USING fts5("Name", content='DeviceType', content_rowid='Id');

CREATE TRIGGER "FTS_DeviceType_ai" AFTER INSERT ON "DeviceType" BEGIN
    INSERT INTO "FTS_DeviceType"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE TRIGGER "FTS_DeviceType_ad" AFTER DELETE ON "DeviceType" BEGIN
    INSERT INTO "FTS_DeviceType"("FTS_DeviceType", rowid, "Name") VALUES ('delete', old."Id", old."Name");
END;

CREATE TRIGGER "FTS_DeviceType_au" AFTER UPDATE ON "DeviceType" BEGIN
    INSERT INTO "FTS_DeviceType"("FTS_DeviceType", rowid, "Name") VALUES ('delete', old."Id", old."Name");
    INSERT INTO "FTS_DeviceType"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE VIRTUAL TABLE "FTS_Drawing" USING fts5("Name", content='Drawing', content_rowid='Id');

CREATE TRIGGER "FTS_Drawing_ai" AFTER INSERT ON "Drawing" BEGIN
    INSERT INTO "FTS_Drawing"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE TRIGGER "FTS_Drawing_ad" AFTER DELETE ON "Drawing" BEGIN
    INSERT INTO "FTS_Drawing"("FTS_Drawing", rowid, "Name") VALUES ('delete', old."Id", old."Name");
END;

CREATE TRIGGER "FTS_Drawing_au" AFTER UPDATE ON "Drawing" BEGIN
    INSERT INTO "FTS_Drawing"("FTS_Drawing", rowid, "Name") VALUES ('delete', old."Id", old."Name");
    INSERT INTO "FTS_Drawing"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE VIRTUAL TABLE "FTS_DrawingSet" USING fts5("Name", content='DrawingSet', content_rowid='Id');

CREATE TRIGGER "FTS_DrawingSet_ai" AFTER INSERT ON "DrawingSet" BEGIN
    INSERT INTO "FTS_DrawingSet"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE TRIGGER "FTS_DrawingSet_ad" AFTER DELETE ON "DrawingSet" BEGIN
    INSERT INTO "FTS_DrawingSet"("FTS_DrawingSet", rowid, "Name") VALUES ('delete', old."Id", old."Name");
END;

CREATE TRIGGER "FTS_DrawingSet_au" AFTER UPDATE ON "DrawingSet" BEGIN
    INSERT INTO "FTS_DrawingSet"("FTS_DrawingSet", rowid, "Name") VALUES ('delete', old."Id", old."Name");
    INSERT INTO "FTS_DrawingSet"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE VIRTUAL TABLE "FTS_EavFile" USING fts5("FileName", content='EavFile', content_rowid='Id');

CREATE TRIGGER "FTS_EavFile_ai" AFTER INSERT ON "EavFile" BEGIN
    INSERT INTO "FTS_EavFile"(rowid, "FileName") VALUES (new."Id", new."FileName");
END;

CREATE TRIGGER "FTS_EavFile_ad" AFTER DELETE ON "EavFile" BEGIN
    INSERT INTO "FTS_EavFile"("FTS_EavFile", rowid, "FileName") VALUES ('delete', old."Id", old."FileName");
END;

CREATE TRIGGER "FTS_EavFile_au" AFTER UPDATE ON "EavFile" BEGIN
    INSERT INTO "FTS_EavFile"("FTS_EavFile", rowid, "FileName") VALUES ('delete', old."Id", old."FileName");
    INSERT INTO "FTS_EavFile"(rowid, "FileName") VALUES (new."Id", new."FileName");
END;

CREATE VIRTUAL TABLE "FTS_EntityUpdate" USING fts5("Description", content='EntityUpdate', content_rowid='Id');

CREATE TRIGGER "FTS_EntityUpdate_ai" AFTER INSERT ON "EntityUpdate" BEGIN
    INSERT INTO "FTS_EntityUpdate"(rowid, "Description") VALUES (new."Id", new."Description");
END;

CREATE TRIGGER "FTS_EntityUpdate_ad" AFTER DELETE ON "EntityUpdate" BEGIN
    INSERT INTO "FTS_EntityUpdate"("FTS_EntityUpdate", rowid, "Description") VALUES ('delete', old."Id", old."Description");
END;

CREATE TRIGGER "FTS_EntityUpdate_au" AFTER UPDATE ON "EntityUpdate" BEGIN
    INSERT INTO "FTS_EntityUpdate"("FTS_EntityUpdate", rowid, "Description") VALUES ('delete', old."Id", old."Description");
    INSERT INTO "FTS_EntityUpdate"(rowid, "Description") VALUES (new."Id", new."Description");
END;

CREATE VIRTUAL TABLE "FTS_JobNumber" USING fts5("CompositeJobNumber", content='JobNumber', content_rowid='Id');

CREATE TRIGGER "FTS_JobNumber_ai" AFTER INSERT ON "JobNumber" BEGIN
    INSERT INTO "FTS_JobNumber"(rowid, "CompositeJobNumber") VALUES (new."Id", new."CompositeJobNumber");
END;

CREATE TRIGGER "FTS_JobNumber_ad" AFTER DELETE ON "JobNumber" BEGIN
    INSERT INTO "FTS_JobNumber"("FTS_JobNumber", rowid, "CompositeJobNumber") VALUES ('delete', old."Id", old."CompositeJobNumber");
END;

CREATE TRIGGER "FTS_JobNumber_au" AFTER UPDATE ON "JobNumber" BEGIN
    INSERT INTO "FTS_JobNumber"("FTS_JobNumber", rowid, "CompositeJobNumber") VALUES ('delete', old."Id", old."CompositeJobNumber");
    INSERT INTO "FTS_JobNumber"(rowid, "CompositeJobNumber") VALUES (new."Id", new."CompositeJobNumber");
END;

CREATE VIRTUAL TABLE "FTS_Location" USING fts5("Name", "Description", content='Location', content_rowid='Id');

CREATE TRIGGER "FTS_Location_ai" AFTER INSERT ON "Location" BEGIN
    INSERT INTO "FTS_Location"(rowid, "Name", "Description") VALUES (new."Id", new."Name", new."Description");
END;

CREATE TRIGGER "FTS_Location_ad" AFTER DELETE ON "Location" BEGIN
    INSERT INTO "FTS_Location"("FTS_Location", rowid, "Name", "Description") VALUES ('delete', old."Id", old."Name", old."Description");
END;

CREATE TRIGGER "FTS_Location_au" AFTER UPDATE ON "Location" BEGIN
    INSERT INTO "FTS_Location"("FTS_Location", rowid, "Name", "Description") VALUES ('delete', old."Id", old."Name", old."Description");
    INSERT INTO "FTS_Location"(rowid, "Name", "Description") VALUES (new."Id", new."Name", new."Description");
END;

CREATE VIRTUAL TABLE "FTS_LocationType" USING fts5("Name", content='LocationType', content_rowid='Id');

CREATE TRIGGER "FTS_LocationType_ai" AFTER INSERT ON "LocationType" BEGIN
    INSERT INTO "FTS_LocationType"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE TRIGGER "FTS_LocationType_ad" AFTER DELETE ON "LocationType" BEGIN
    INSERT INTO "FTS_LocationType"("FTS_LocationType", rowid, "Name") VALUES ('delete', old."Id", old."Name");
END;

CREATE TRIGGER "FTS_LocationType_au" AFTER UPDATE ON "LocationType" BEGIN
    INSERT INTO "FTS_LocationType"("FTS_LocationType", rowid, "Name") VALUES ('delete', old."Id", old."Name");
    INSERT INTO "FTS_LocationType"(rowid, "Name") VALUES (new."Id", new."Name");
END;

CREATE VIRTUAL TABLE "FTS_SR" USING fts5("Name", "Number", "ExternalNumber", content='SR', content_rowid='Id');

CREATE TRIGGER "FTS_SR_ai" AFTER INSERT ON "SR" BEGIN
    INSERT INTO "FTS_SR"(rowid, "Name", "Number", "ExternalNumber") VALUES (new."Id", new."Name", new."Number", new."ExternalNumber");
END;

CREATE TRIGGER "FTS_SR_ad" AFTER DELETE ON "SR" BEGIN
    INSERT INTO "FTS_SR"("FTS_SR", rowid, "Name", "Number", "ExternalNumber") VALUES ('delete', old."Id", old."Name", old."Number", old."ExternalNumber");
END;

CREATE TRIGGER "FTS_SR_au" AFTER UPDATE ON "SR" BEGIN
    INSERT INTO "FTS_SR"("FTS_SR", rowid, "Name", "Number", "ExternalNumber") VALUES ('delete', old."Id", old."Name", old."Number", old."ExternalNumber");
    INSERT INTO "FTS_SR"(rowid, "Name", "Number", "ExternalNumber") VALUES (new."Id", new."Name", new."Number", new."ExternalNumber");
END;

CREATE VIRTUAL TABLE "FTS_SrAttributeDouble" USING fts5("Value", content='SRAttributeDouble', content_rowid='Id');

CREATE TRIGGER "FTS_SrAttributeDouble_ai" AFTER INSERT ON "SRAttributeDouble" BEGIN
    INSERT INTO "FTS_SrAttributeDouble"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_SrAttributeDouble_ad" AFTER DELETE ON "SRAttributeDouble" BEGIN
    INSERT INTO "FTS_SrAttributeDouble"("FTS_SrAttributeDouble", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_SrAttributeDouble_au" AFTER UPDATE ON "SRAttributeDouble" BEGIN
    INSERT INTO "FTS_SrAttributeDouble"("FTS_SrAttributeDouble", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_SrAttributeDouble"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_SrAttributeLong" USING fts5("Value", content='SRAttributeLong', content_rowid='Id');

CREATE TRIGGER "FTS_SrAttributeLong_ai" AFTER INSERT ON "SRAttributeLong" BEGIN
    INSERT INTO "FTS_SrAttributeLong"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_SrAttributeLong_ad" AFTER DELETE ON "SRAttributeLong" BEGIN
    INSERT INTO "FTS_SrAttributeLong"("FTS_SrAttributeLong", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_SrAttributeLong_au" AFTER UPDATE ON "SRAttributeLong" BEGIN
    INSERT INTO "FTS_SrAttributeLong"("FTS_SrAttributeLong", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_SrAttributeLong"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_SrAttributeString" USING fts5("Value", content='SRAttributeString', content_rowid='Id');

CREATE TRIGGER "FTS_SrAttributeString_ai" AFTER INSERT ON "SRAttributeString" BEGIN
    INSERT INTO "FTS_SrAttributeString"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_SrAttributeString_ad" AFTER DELETE ON "SRAttributeString" BEGIN
    INSERT INTO "FTS_SrAttributeString"("FTS_SrAttributeString", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_SrAttributeString_au" AFTER UPDATE ON "SRAttributeString" BEGIN
    INSERT INTO "FTS_SrAttributeString"("FTS_SrAttributeString", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_SrAttributeString"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_WorkForm" USING fts5("Name", "Description", content='WorkForm', content_rowid='Id');

CREATE TRIGGER "FTS_WorkForm_ai" AFTER INSERT ON "WorkForm" BEGIN
    INSERT INTO "FTS_WorkForm"(rowid, "Name", "Description") VALUES (new."Id", new."Name", new."Description");
END;

CREATE TRIGGER "FTS_WorkForm_ad" AFTER DELETE ON "WorkForm" BEGIN
    INSERT INTO "FTS_WorkForm"("FTS_WorkForm", rowid, "Name", "Description") VALUES ('delete', old."Id", old."Name", old."Description");
END;

CREATE TRIGGER "FTS_WorkForm_au" AFTER UPDATE ON "WorkForm" BEGIN
    INSERT INTO "FTS_WorkForm"("FTS_WorkForm", rowid, "Name", "Description") VALUES ('delete', old."Id", old."Name", old."Description");
    INSERT INTO "FTS_WorkForm"(rowid, "Name", "Description") VALUES (new."Id", new."Name", new."Description");
END;

CREATE VIRTUAL TABLE "FTS_WorkFormData" USING fts5("FileName", content='WorkFormData', content_rowid='Id');

CREATE TRIGGER "FTS_WorkFormData_ai" AFTER INSERT ON "WorkFormData" BEGIN
    INSERT INTO "FTS_WorkFormData"(rowid, "FileName") VALUES (new."Id", new."FileName");
END;

CREATE TRIGGER "FTS_WorkFormData_ad" AFTER DELETE ON "WorkFormData" BEGIN
    INSERT INTO "FTS_WorkFormData"("FTS_WorkFormData", rowid, "FileName") VALUES ('delete', old."Id", old."FileName");
END;

CREATE TRIGGER "FTS_WorkFormData_au" AFTER UPDATE ON "WorkFormData" BEGIN
    INSERT INTO "FTS_WorkFormData"("FTS_WorkFormData", rowid, "FileName") VALUES ('delete', old."Id", old."FileName");
    INSERT INTO "FTS_WorkFormData"(rowid, "FileName") VALUES (new."Id", new."FileName");
END;

CREATE VIRTUAL TABLE "FTS_WorkFormRevision" USING fts5("Comment", "FileName", content='WorkFormRevision', content_rowid='Id');

CREATE TRIGGER "FTS_WorkFormRevision_ai" AFTER INSERT ON "WorkFormRevision" BEGIN
    INSERT INTO "FTS_WorkFormRevision"(rowid, "Comment", "FileName") VALUES (new."Id", new."Comment", new."FileName");
END;

CREATE TRIGGER "FTS_WorkFormRevision_ad" AFTER DELETE ON "WorkFormRevision" BEGIN
    INSERT INTO "FTS_WorkFormRevision"("FTS_WorkFormRevision", rowid, "Comment", "FileName") VALUES ('delete', old."Id", old."Comment", old."FileName");
END;

CREATE TRIGGER "FTS_WorkFormRevision_au" AFTER UPDATE ON "WorkFormRevision" BEGIN
    INSERT INTO "FTS_WorkFormRevision"("FTS_WorkFormRevision", rowid, "Comment", "FileName") VALUES ('delete', old."Id", old."Comment", old."FileName");
    INSERT INTO "FTS_WorkFormRevision"(rowid, "Comment", "FileName") VALUES (new."Id", new."Comment", new."FileName");
END;

CREATE VIRTUAL TABLE "FTS_WorkFormValueDouble" USING fts5("Value", content='WorkFormValueDouble', content_rowid='Id');

CREATE TRIGGER "FTS_WorkFormValueDouble_ai" AFTER INSERT ON "WorkFormValueDouble" BEGIN
    INSERT INTO "FTS_WorkFormValueDouble"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_WorkFormValueDouble_ad" AFTER DELETE ON "WorkFormValueDouble" BEGIN
    INSERT INTO "FTS_WorkFormValueDouble"("FTS_WorkFormValueDouble", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_WorkFormValueDouble_au" AFTER UPDATE ON "WorkFormValueDouble" BEGIN
    INSERT INTO "FTS_WorkFormValueDouble"("FTS_WorkFormValueDouble", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_WorkFormValueDouble"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_WorkFormValueLong" USING fts5("Value", content='WorkFormValueLong', content_rowid='Id');

CREATE TRIGGER "FTS_WorkFormValueLong_ai" AFTER INSERT ON "WorkFormValueLong" BEGIN
    INSERT INTO "FTS_WorkFormValueLong"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_WorkFormValueLong_ad" AFTER DELETE ON "WorkFormValueLong" BEGIN
    INSERT INTO "FTS_WorkFormValueLong"("FTS_WorkFormValueLong", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_WorkFormValueLong_au" AFTER UPDATE ON "WorkFormValueLong" BEGIN
    INSERT INTO "FTS_WorkFormValueLong"("FTS_WorkFormValueLong", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_WorkFormValueLong"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_WorkFormValueString" USING fts5("Value", content='WorkFormValueString', content_rowid='Id');

CREATE TRIGGER "FTS_WorkFormValueString_ai" AFTER INSERT ON "WorkFormValueString" BEGIN
    INSERT INTO "FTS_WorkFormValueString"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE TRIGGER "FTS_WorkFormValueString_ad" AFTER DELETE ON "WorkFormValueString" BEGIN
    INSERT INTO "FTS_WorkFormValueString"("FTS_WorkFormValueString", rowid, "Value") VALUES ('delete', old."Id", old."Value");
END;

CREATE TRIGGER "FTS_WorkFormValueString_au" AFTER UPDATE ON "WorkFormValueString" BEGIN
    INSERT INTO "FTS_WorkFormValueString"("FTS_WorkFormValueString", rowid, "Value") VALUES ('delete', old."Id", old."Value");
    INSERT INTO "FTS_WorkFormValueString"(rowid, "Value") VALUES (new."Id", new."Value");
END;

CREATE VIRTUAL TABLE "FTS_WT" USING fts5("Name", "Number", content='WT', content_rowid='Id');

CREATE TRIGGER "FTS_WT_ai" AFTER INSERT ON "WT" BEGIN
    INSERT INTO "FTS_WT"(rowid, "Name", "Number") VALUES (new."Id", new."Name", new."Number");
END;

CREATE TRIGGER "FTS_WT_ad" AFTER DELETE ON "WT" BEGIN
    INSERT INTO "FTS_WT"("FTS_WT", rowid, "Name", "Number") VALUES ('delete', old."Id", old."Name", old."Number");
END;

CREATE TRIGGER "FTS_WT_au" AFTER UPDATE ON "WT" BEGIN
    INSERT INTO "FTS_WT"("FTS_WT", rowid, "Name", "Number") VALUES ('delete', old."Id", old."Name", old."Number");
    INSERT INTO "FTS_WT"(rowid, "Name", "Number") VALUES (new."Id", new."Name", new."Number");
END;
