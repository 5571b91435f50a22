/*
 * Defines the messages for an on-site outlet hub: enrolment with the cloud, device pairing by
 * session and code, discovery, heartbeats and revocation, fleet and status reports, backups, and a
 * push/pull sync exchange. Queued work travels as OutletSyncOperationDto entries, each with a Guid
 * OperationId and its payload as a JSON string. A push result sorts those ids into accepted,
 * duplicate and rejected lists, so each outcome can be matched back to its entry. A pull can
 * return a snapshot of tables whose rows are JSON text, and offline payloads wrap the ordinary
 * invoice and shift requests alongside local ids and numbers.
 */
using System;
using System.Collections.Generic;

namespace POS.Shared.Dtos;

public sealed class OutletHubEnrollResultDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; } = string.Empty;
    public string HubToken { get; set; } = string.Empty;
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string OutletCode { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    /// <summary>
    /// Non-nullable here, so an enrol result always holds a date (DateTime.MinValue if unset),
    /// whereas OutletHubStatusDto keeps the same value nullable.
    /// </summary>
    public DateTime EntitlementExpiresAtUtc { get; set; }
}

public sealed class OutletHubPairRequestDto
{
    public string CloudApiBaseUrl { get; set; } = string.Empty;
    public string SyncCode { get; set; } = string.Empty;
    public string DeviceName { get; set; } = string.Empty;
}

public sealed class OutletHubDevicePairRequestDto
{
    public string SessionId { get; set; } = string.Empty;
    public string PairingCode { get; set; } = string.Empty;
    public string AppCode { get; set; } = string.Empty;
    public string DeviceType { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public string UserDisplayName { get; set; } = string.Empty;
}

public sealed class OutletHubDevicePairResultDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; } = string.Empty;
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
}

public sealed class OutletHubDiscoveryDto
{
    /// <summary>
    /// Defaults to a fixed protocol identifier, so every discovery response built from this type
    /// carries it unless it is overwritten.
    /// </summary>
    public string Protocol { get; set; } = "galdano-hub-v1";
    public bool IsPaired { get; set; }
    public bool IsOperationalDataReady { get; set; }
    public string HubId { get; set; } = string.Empty;
    public string HubName { get; set; } = string.Empty;
    public string OutletCode { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public string LocalApiBaseUrl { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public int RegisteredDevices { get; set; }
    public int OnlineDevices { get; set; }
    public int ConnectedUsers { get; set; }
    public DateTime RespondedAtUtc { get; set; }
}

public sealed class OutletHubPairingSessionDto
{
    public string SessionId { get; set; } = string.Empty;
    public string PairingCode { get; set; } = string.Empty;
    public string PairingUri { get; set; } = string.Empty;
    public string QrImageDataUrl { get; set; } = string.Empty;
    public string AppCode { get; set; } = "CAPTAIN";
    /// <summary>
    /// AppName is computed once at construction from the default "CAPTAIN" code; setting AppCode
    /// later does not update it.
    /// </summary>
    public string AppName { get; set; } = SubscriptionAppCodes.DisplayName("CAPTAIN");
    public DateTime ExpiresAtUtc { get; set; }
}

public sealed class OutletHubDeviceHeartbeatResultDto
{
    public bool IsEnabled { get; set; }
    public bool IsRevoked { get; set; }
    public DateTime ServerTimeUtc { get; set; }
    public string Message { get; set; } = string.Empty;
}

public sealed class OutletHubDeviceRevokeRequestDto
{
    public string Reason { get; set; } = string.Empty;
}

public sealed class OutletHubFleetHealthDto
{
    public int RegisteredDevices { get; set; }
    public int OnlineDevices { get; set; }
    public int AttentionDevices { get; set; }
    public int RevokedDevices { get; set; }
    public int ConnectedUsers { get; set; }
    public DateTime GeneratedAtUtc { get; set; }
    public List<OutletHubAppUsageDto> AppUsage { get; set; } = new();
    public List<OutletHubDeviceDto> Devices { get; set; } = new();
}

public sealed class OutletHubAppUsageDto
{
    public string AppCode { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public int RegisteredDevices { get; set; }
    public int OnlineDevices { get; set; }
    public int ConnectedUsers { get; set; }
}

public sealed class OutletHubDeviceDto
{
    public string DeviceId { get; set; } = string.Empty;
    public string DeviceName { get; set; } = string.Empty;
    public string DeviceType { get; set; } = string.Empty;
    public string AppCode { get; set; } = string.Empty;
    public string UserDisplayName { get; set; } = string.Empty;
    public bool IsOnline { get; set; }
    public bool IsRevoked { get; set; }
    public DateTime? LastSeenAtUtc { get; set; }
}

public sealed class OutletHubStatusDto
{
    public string HubId { get; set; } = string.Empty;
    public string HubName { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to OutletHubModes.Cloud, the same default OutletEndpointProfileDto uses.
    /// </summary>
    public string Mode { get; set; } = OutletHubModes.Cloud;
    public bool IsPaired { get; set; }
    public bool IsLocalDatabaseReady { get; set; }
    public bool IsOperationalDataReady { get; set; }
    public bool IsCloudReachable { get; set; }
    public bool IsLanReachable { get; set; }
    public int? ClientTenantId { get; set; }
    public int? OutletId { get; set; }
    public string OutletCode { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public string LocalApiBaseUrl { get; set; } = string.Empty;
    public string CloudApiBaseUrl { get; set; } = string.Empty;
    /// <summary>
    /// Pending and failed operation counts are long, unlike the int device and user counters below.
    /// </summary>
    public long PendingUploadCount { get; set; }
    public long PendingDownloadCount { get; set; }
    public long FailedOperationCount { get; set; }
    public DateTime? LastCloudContactUtc { get; set; }
    public DateTime? LastSuccessfulSyncUtc { get; set; }
    public DateTime? LastDownloadAtUtc { get; set; }
    public DateTime? EntitlementExpiresAtUtc { get; set; }
    public string CloudContentHash { get; set; } = string.Empty;
    public string LastError { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public int RegisteredDevices { get; set; }
    public int OnlineDevices { get; set; }
    public int ConnectedUsers { get; set; }
    /// <summary>
    /// Starts as a new instance, so a status always carries a non-null backup block.
    /// </summary>
    public OutletHubBackupStatusDto Backup { get; set; } = new();
}

public sealed class OutletHubBackupStatusDto
{
    public bool IsEnabled { get; set; }
    public bool IsHealthy { get; set; }
    public bool IsBackupInProgress { get; set; }
    public string BackupDirectory { get; set; } = string.Empty;
    public DateTime? LastBackupAtUtc { get; set; }
    public DateTime? NextBackupAtUtc { get; set; }
    public string LastBackupFileName { get; set; } = string.Empty;
    public long LastBackupSizeBytes { get; set; }
    public int RetainedBackupCount { get; set; }
    public int RetentionDays { get; set; }
    public long AvailableDiskSpaceBytes { get; set; }
    public string LastError { get; set; } = string.Empty;
}

public sealed class OutletHubBackupItemDto
{
    public string FileName { get; set; } = string.Empty;
    public DateTime CreatedAtUtc { get; set; }
    public long SizeBytes { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string OutletCode { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public bool IsAutomatic { get; set; }
    public bool IsValidated { get; set; }
    public string Sha256 { get; set; } = string.Empty;
}

public sealed class OutletHubBackupResultDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a result can report only IsSuccess and Message without any backup item.
    /// </summary>
    public OutletHubBackupItemDto? Backup { get; set; }
}

public sealed class OutletSyncPushRequestDto
{
    public string HubId { get; set; } = string.Empty;
    public List<OutletSyncOperationDto> Operations { get; set; } = new();
}

public sealed class OutletSyncOperationDto
{
    /// <summary>
    /// This Guid is the key that OutletSyncPushResultDto, OutletSyncFailureDto and
    /// OutletSyncRetryRequestDto use to refer back to the operation.
    /// </summary>
    public Guid OperationId { get; set; }
    public string OperationType { get; set; } = string.Empty;
    public string PayloadJson { get; set; } = string.Empty;
    public DateTime OccurredAtUtc { get; set; }
}

public sealed class OutletSyncFailureDto
{
    public Guid OperationId { get; set; }
    public string OperationType { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public DateTime FailedAtUtc { get; set; }
}

public sealed class OutletSyncPushResultDto
{
    public DateTime ServerTimeUtc { get; set; }
    public List<Guid> AcceptedOperationIds { get; set; } = new();
    /// <summary>
    /// Duplicates are listed apart from accepted and rejected ids, so a sender can tell an
    /// operation the server already had from a newly accepted one.
    /// </summary>
    public List<Guid> DuplicateOperationIds { get; set; } = new();
    public List<OutletSyncRejectedOperationDto> RejectedOperations { get; set; } = new();
}

public sealed class OutletSyncPullResultDto
{
    public bool HasChanges { get; set; }
    public long CloudSequence { get; set; }
    public string ContentHash { get; set; } = string.Empty;
    public DateTime ServerTimeUtc { get; set; }
    /// <summary>
    /// Nullable, so a pull result can carry HasChanges, the sequence and the hash without a
    /// snapshot.
    /// </summary>
    public OutletBootstrapSnapshotDto? Snapshot { get; set; }
}

public sealed class OutletSyncRetryRequestDto
{
    /// <summary>
    /// Both a flag and an id list are carried; this class does not define which applies when both
    /// are set.
    /// </summary>
    public bool RetryAll { get; set; }
    public List<Guid> OperationIds { get; set; } = new();
}

public sealed class OutletSyncRetryResultDto
{
    public int QueuedCount { get; set; }
    public string Message { get; set; } = string.Empty;
}

public sealed class OutletSyncRejectedOperationDto
{
    public Guid OperationId { get; set; }
    public string Reason { get; set; } = string.Empty;
}

public sealed class OutletBootstrapSnapshotDto
{
    /// <summary>
    /// Starts at 1 for every snapshot built without setting it.
    /// </summary>
    public int SchemaVersion { get; set; } = 1;
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public DateTime GeneratedAtUtc { get; set; }
    public string ContentHash { get; set; } = string.Empty;
    public List<OutletBootstrapTableDto> Tables { get; set; } = new();
}

public sealed class OutletBootstrapTableDto
{
    public string TableName { get; set; } = string.Empty;
    public int RowCount { get; set; }
    /// <summary>
    /// Defaults to "[]", an empty JSON array, so a table with no rows still holds parseable JSON;
    /// RowCount is a separate field and nothing here ties it to the array length.
    /// </summary>
    public string RowsJson { get; set; } = "[]";
}

public sealed class OutletOfflineOperationEnvelopeDto
{
    /// <summary>
    /// UserId and StaffUserId are both nullable, so an envelope may carry either, both or neither.
    /// </summary>
    public int? UserId { get; set; }
    public int? StaffUserId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string PayloadJson { get; set; } = string.Empty;
}

public sealed class OutletOfflineInvoiceOperationDto
{
    /// <summary>
    /// The local invoice id and number sit beside the wrapped CreateInvoiceDto, which starts as a
    /// new instance rather than null.
    /// </summary>
    public int LocalInvoiceId { get; set; }
    public string LocalInvoiceNumber { get; set; } = string.Empty;
    public DateTime SavedAtUtc { get; set; }
    public CreateInvoiceDto Request { get; set; } = new();
}

public sealed class OutletOfflineSeriesReservationDto
{
    public string SeriesType { get; set; } = string.Empty;
    public string LocalNumber { get; set; } = string.Empty;
    public DateTime ReservedAtUtc { get; set; }
}

public sealed class OutletOfflineShiftOpenOperationDto
{
    public int LocalShiftId { get; set; }
    public string LocalShiftNumber { get; set; } = string.Empty;
    public DateTime OccurredAtUtc { get; set; }
    public OpenShiftDto Request { get; set; } = new();
}

public sealed class OutletOfflineShiftCloseOperationDto
{
    /// <summary>
    /// The close operation carries its own OutletId, which the open operation does not.
    /// </summary>
    public int OutletId { get; set; }
    public int LocalShiftId { get; set; }
    public string LocalShiftNumber { get; set; } = string.Empty;
    public DateTime OccurredAtUtc { get; set; }
    public CloseShiftDto Request { get; set; } = new();
}

public sealed class OutletEndpointProfileDto
{
    public string Mode { get; set; } = OutletHubModes.Cloud;
    public string CloudApiBaseUrl { get; set; } = string.Empty;
    public string LocalApiBaseUrl { get; set; } = string.Empty;
    public bool LocalApiHealthy { get; set; }
    public bool LocalOperationsReady { get; set; }
    public bool CloudApiHealthy { get; set; }
    public DateTime? LastCheckedAtUtc { get; set; }
    /// <summary>
    /// Defaults to "Cloud", matching the default Mode above.
    /// </summary>
    public string ActiveEndpointLabel { get; set; } = "Cloud";
}
