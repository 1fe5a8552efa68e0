// Stand-in for the maintenance server: its whole state (users, sessions, entities by kind, files, logs) and the work on it.
using System.Reflection;
using System.Security.Cryptography;
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>
/// Users with passwords and permissions, sessions, the entities by kind with their last change
/// and deletion time, the uuid → id map, the actionIds already done, and the files with their
/// SHA-512 digests. One lock guards it all.
/// </summary>
public sealed class ServerState
{
    private readonly object gate = new();
    private readonly List<SeedUser> users;
    private readonly Dictionary<string, (long UserId, DateTime LastUsed)> sessions = [];
    private readonly Dictionary<string, List<StoredEntity>> entities = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, long> idsByUuid = [];
    private readonly Dictionary<string, EntityWithId_DTO> doneActions = [];
    private readonly Dictionary<long, StoredFile> files = [];
    private readonly Dictionary<long, long> fileOfOwner = [];
    /// <summary>Seed entities of kinds that are not EntityWithId_DTO (an InstanceSetting_MDTO, …), as the seed gives them.</summary>
    private readonly Dictionary<string, List<IModelId>> plain = new(StringComparer.OrdinalIgnoreCase);
    private readonly DateTime started = DateTime.UtcNow;
    private long lastId;

    public JsonDtoSerializer Serializer { get; } = new(null);
    public string ApiVersion { get; }
    /// <summary>Whether the login shows the banner page (the seed's logonBanner; a test may turn it on for its run).</summary>
    public bool LogonBanner { get; set; }
    public IReadOnlyList<AuthenticationProvider_DTO> Providers { get; }
    public List<RequestLogCreate> Logs { get; } = [];
    /// <summary>Fields a create of a kind must carry, as the server's validation asks (a test may require one for its run); a create without one is refused (400).</summary>
    public HashSet<(string Kind, string Field)> RequiredOnCreate { get; } = [];

    private ServerState(SeedData seed, string folder)
    {
        ApiVersion = seed.ApiVersion;
        LogonBanner = seed.LogonBanner;
        Providers = seed.Providers;
        users = seed.Users;
        DateTime now = DateTime.UtcNow;
        foreach (var (kind, list) in seed.Entities)
        {
            Stored(kind).AddRange(list.OfType<EntityWithId_DTO>().Select(dto => new StoredEntity { Kind = kind, Dto = dto, LastModified = now }));
            if (list.Where(dto => dto is not EntityWithId_DTO).ToList() is { Count: > 0 } others)
                plain[kind] = others;
        }
        entities["User"] = users.Select(u => new StoredEntity { Kind = "User", Dto = u.User, LastModified = now }).ToList();
        foreach (StoredEntity stored in entities.Values.SelectMany(l => l))
            EntityGraph.Walk(stored.Dto, dto => lastId = Math.Max(lastId, dto.Id));
        foreach (SeedFile named in seed.Files)
        {
            byte[] content = System.IO.File.ReadAllBytes(Path.Combine(folder, named.Path));
            files[named.Id] = new StoredFile { Id = named.Id, Name = Path.GetFileName(named.Path), ContentType = named.ContentType, Content = content, Digest = SHA512.HashData(content) };
            lastId = Math.Max(lastId, named.Id);
        }
        foreach (StoredEntity stored in entities.Values.SelectMany(l => l))
        {
            AssignIds(stored.Dto, now);
            stored.Updates.AddRange(((EntityGraph.Get(stored.Dto, "AllUpdates") ?? EntityGraph.Get(stored.Dto, "Updates")) as IEnumerable<object> ?? []).OfType<EntityWithId_DTO>());
        }
        foreach (var (kind, ids) in seed.Deleted)
            foreach (long id in ids)
                Delete(kind, id);
    }

    public static ServerState Load(string seedPath)
    {
        var serializer = new JsonDtoSerializer(null);
        using FileStream stream = System.IO.File.OpenRead(seedPath);
        return new ServerState((SeedData)serializer.Deserialize(typeof(SeedData), stream).GetAwaiter().GetResult(), Path.GetDirectoryName(seedPath));
    }

    // ---- users and sessions

    /// <summary>The user whose name and password match (provider, when given, must be the user's), else why not.</summary>
    public (User_MDTO User, LoginFailed? Reason) CheckLogin(string name, string password, string provider)
    {
        SeedUser user = users.FirstOrDefault(u => string.Equals(u.User.Name, name, StringComparison.OrdinalIgnoreCase));
        if (user is null || user.Password != password)
            return (null, LoginFailed.InvalidNamePassword);
        if (provider is not null && user.User.AuthenticationProvider?.Name is string own && own != provider)
            return (null, LoginFailed.ProviderNotFound);
        return (user.User, null);
    }

    /// <summary>The user of that name signed in by the provider of that name (single sign-on), else null.</summary>
    public User_MDTO ProviderUser(string name, string provider) =>
        users.FirstOrDefault(u => string.Equals(u.User.Name, name, StringComparison.OrdinalIgnoreCase) && u.User.AuthenticationProvider?.Name == provider)?.User;

    /// <summary>The seed user of that name, else null.</summary>
    public User_MDTO User(string name) =>
        users.FirstOrDefault(u => string.Equals(u.User.Name, name, StringComparison.OrdinalIgnoreCase))?.User;

    public string NewSession(long userId)
    {
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        lock (gate)
            sessions[token] = (userId, DateTime.UtcNow);
        return token;
    }

    /// <summary>The session's user (and the session marked as used), or null for no or an ended session.</summary>
    public User_MDTO SessionUser(string token)
    {
        lock (gate)
        {
            if (token is null || !sessions.TryGetValue(token, out var session))
                return null;
            sessions[token] = (session.UserId, DateTime.UtcNow);
            return users.First(u => u.User.Id == session.UserId).User;
        }
    }

    public bool EndSession(string token)
    {
        lock (gate)
            return token is not null && sessions.Remove(token);
    }

    /// <summary>Ends the user's session that was used longest ago.</summary>
    public bool EndLongestNotUsedSession(long userId)
    {
        lock (gate)
        {
            var oldest = sessions.Where(s => s.Value.UserId == userId).OrderBy(s => s.Value.LastUsed).Select(s => s.Key).FirstOrDefault();
            return oldest is not null && sessions.Remove(oldest);
        }
    }

    // ---- entities

    /// <summary>
    /// The live entities of a kind in the given contracts (entities that name no contract always
    /// count) and, of those, the ones changed after updatedAfter; ids lists every live one.
    /// </summary>
    public (List<EntityWithId_DTO> Data, List<long> Ids) Query(string kind, ICollection<long> contractIds, DateTime? updatedAfter,
                                                              ICollection<long> onlyIds = null, Func<EntityWithId_DTO, bool> filter = null)
    {
        lock (gate)
        {
            var live = Stored(kind).Where(s => s.Deleted is null && Fits(kind, s.Dto)
                    && (onlyIds is not { Count: > 0 } || onlyIds.Contains(s.Dto.Id))
                    && (filter is null || filter(s.Dto))
                    && (contractIds is not { Count: > 0 } || EntityGraph.ContractIds(s.Dto).ToList() is var ids && (ids.Count == 0 || ids.Any(contractIds.Contains))))
                .ToList();
            return (live.Where(s => updatedAfter is null || s.LastModified > updatedAfter).Select(s => s.Dto).ToList(),
                    live.Select(s => s.Dto.Id).ToList());
        }
    }

    /// <summary>The seed entities of a kind that is not EntityWithId_DTO, when the seed is newer than updatedAfter, and all their ids.</summary>
    public (List<IModelId> Data, List<long> Ids) Plain(string kind, DateTime? updatedAfter)
    {
        List<IModelId> list = plain.GetValueOrDefault(kind) ?? [];
        return (updatedAfter is null || started > updatedAfter ? list : [], list.OfType<IHasId>().Select(e => e.Id).ToList());
    }

    /// <summary>The updates of the live entities of a kind (in the contracts, of those ids) changed after updatedAfter.</summary>
    public List<EntityWithId_DTO> Updates(string kind, ICollection<long> contractIds, DateTime? updatedAfter, ICollection<long> parentIds)
    {
        var (parents, _) = Query(kind, contractIds, updatedAfter, parentIds);
        lock (gate)
            return Stored(kind).Where(s => parents.Contains(s.Dto)).SelectMany(s => s.Updates).ToList();
    }

    /// <summary>Ids of the entities of a kind deleted after the time given.</summary>
    public List<long> DeletedIds(string kind, DateTime? deletedAfter)
    {
        lock (gate)
            return Stored(kind).Where(s => s.Deleted is DateTime d && Fits(kind, s.Dto) && (deletedAfter is null || d > deletedAfter)).Select(s => s.Dto.Id).ToList();
    }

    /// <summary>Marks an entity deleted (it leaves the lists and the ids, and enters the deleted ids).</summary>
    private bool Delete(string kind, long id)
    {
        lock (gate)
        {
            StoredEntity stored = Stored(kind).FirstOrDefault(s => s.Dto.Id == id && s.Deleted is null);
            if (stored is null)
                return false;
            stored.Deleted = stored.LastModified = DateTime.UtcNow;
            return true;
        }
    }

    /// <summary>
    /// Does an upload action (SRCreate, SRUpdate, WTTransit, …): creates the entity it carries
    /// (id null) or merges it into entity id (a device's transit or update without its lists), adds its entityUpdate (unless its uuid is held) to the
    /// entity's updates, moves it to the transition's target state, keeps submitted form data, adds
    /// the custom-field values of the valueLists, hands out ids for everything new (the same id for a
    /// uuid already known), and returns the entity. A repeated actionId or created uuid returns the
    /// entity without doing the action again.
    /// </summary>
    public EntityWithId_DTO Apply(string kind, object action, long? id, IEnumerable<string> valueLists)
    {
        lock (gate)
        {
            string actionId = (action as IHasUUIDAction)?.ActionId;
            if (actionId is not null && doneActions.TryGetValue(actionId, out EntityWithId_DTO done))
                return done;
            var sent = EntityGraph.Get(action, "Entity") as EntityWithId_DTO;
            StoredEntity stored;
            if (id is null)
            {
                if (sent is null)
                    throw new BadHttpRequestException("The action carries no entity.");
                // A create of a uuid already held is a repeat: the entity as it stands is the answer.
                if (sent is IHasUUID { Uuid: string uuid } && idsByUuid.TryGetValue(uuid, out long known)
                    && Stored(kind).FirstOrDefault(s => s.Dto.Id == known) is StoredEntity existing)
                    return existing.Dto;
                if (RequiredOnCreate.FirstOrDefault(r => r.Kind == kind && EntityGraph.Get(sent, r.Field) is null or "") is { Field: string missing })
                    throw new BadHttpRequestException($"{kind} {missing} is required");
                sent.Id = 0;
                stored = new StoredEntity { Kind = kind, Dto = sent };
                Stored(kind).Add(stored);
            }
            else
            {
                stored = Stored(kind).FirstOrDefault(s => s.Dto.Id == id && s.Deleted is null)
                    ?? throw new BadHttpRequestException($"{kind} {id} not found", StatusCodes.Status404NotFound);
                // A device's transit or update moves the device or adds its update (its fields come as the action's value lists):
                // the lists of the device it carries (mapped as the client loaded it, without its contracts) stay as stored.
                // A case's or ticket's transit carries its form's lists.
                if (sent is not null)
                    EntityGraph.Merge(stored.Dto, sent, lists: action is not (DeviceTransit or DeviceUpdate));
                // A confirmation reset clears the date and who confirmed, which the asset it carries leaves out.
                if (action is AssetConfirm { Confirmed: false } && stored.Dto is AssetBase_DTO asset)
                    (asset.Confirmed, asset.ConfirmBy) = (null, null);
            }
            if (EntityGraph.Get(action, "EntityUpdate") is EntityWithId_DTO update
                && !(update is IHasUUID { Uuid: string updateUuid } && idsByUuid.ContainsKey(updateUuid)))
            {
                stored.Updates.Add(update);
                if (!EntityGraph.AddTo(stored.Dto, "AllUpdates", update))
                    EntityGraph.AddTo(stored.Dto, "Updates", update);
            }
            foreach (string list in valueLists)
            {
                foreach (object value in EntityGraph.Get(action, list) as System.Collections.IEnumerable ?? Array.Empty<object>())
                    EntityGraph.AddTo(stored.Dto, "CustomFieldValues", value);
            }
            // Submitted form data is kept as the server serves it: its revision (sent as a stub of the base type) and its task as references of their stored types.
            if (EntityGraph.Get(action, "FormData") is WorkFormData_DTO formData
                && stored.Dto.GetType().GetProperty("FormData") is PropertyInfo formProperty && formProperty.PropertyType.IsInstanceOfType(formData))
            {
                (formData.Revision, formData.Task) = (Reference(formData.Revision), Reference((Task_DTO)stored.Dto));
                formProperty.SetValue(stored.Dto, formData);
            }
            // A task created from a task set template for a subject case goes in a new task set of that template, on that case.
            if (id is null && action is DeviceTaskCreate { TaskSetTemplate: not null } create && stored.Dto is ImmsTask_DTO task)
            {
                task.TaskSet ??= new TaskSet_DTO { TaskSetTemplate = create.TaskSetTemplate };
                task.Sr ??= create.Subject;
            }
            // The client sends a transition by id: its target is the one in the stored state machine.
            if (EntityGraph.Get(action, "EntityTransition") is MachineTransition_DTO sentTransition
                && (sentTransition.Target ?? StoredTransition(sentTransition.Id)?.Target) is EntityState_DTO target)
            {
                PropertyInfo state = stored.Dto.GetType().GetProperty("State");
                if (state is not null && state.PropertyType.IsInstanceOfType(target))
                    state.SetValue(stored.Dto, target);
            }
            DateTime now = DateTime.UtcNow;
            stored.LastModified = now;
            if (stored.Dto is IHasLastModified changed)
                changed.LastModified = now;
            AssignIds(stored.Dto, now);
            if (stored.Dto is WT_DTO { Sr: not null } ticket)
                LinkTicket(ticket, now);
            if (actionId is not null)
                doneActions[actionId] = stored.Dto;
            return stored.Dto;
        }
    }

    /// <summary>Edits a drawing (public/drawings/{id}) with the values the edit sets (its location, …); returns it as the public API gives it.</summary>
    public Drawing_PDTO EditDrawing(long id, DrawingCreateEditBase_IDTO edit)
    {
        lock (gate)
        {
            StoredEntity stored = Stored("Drawing").FirstOrDefault(s => s.Dto.Id == id && s.Deleted is null)
                ?? throw new BadHttpRequestException($"Drawing {id} not found", StatusCodes.Status404NotFound);
            var drawing = (Drawing_DTO)stored.Dto;
            drawing.Name = edit.Name ?? drawing.Name;
            drawing.Description = edit.Description ?? drawing.Description;
            drawing.FileName = edit.FileName ?? drawing.FileName;
            if (edit.LocationId is long location)
                drawing.Location = new Location_DTO { Id = location, ReferenceOnly = true };
            if (edit.CategoryId is long category)
                drawing.Category = new DrawingCategory_DTO { Id = category, ReferenceOnly = true };
            if (edit.DrawingSetId is long set)
                drawing.DrawingSet = new DrawingSet_DTO { Id = set, ReferenceOnly = true };
            if (edit.FileId is long file)
                drawing.FileMetaData = new FileMetaData_DTO { Id = file };
            stored.LastModified = DateTime.UtcNow;
            drawing.LastModified = drawing.Updated = stored.LastModified;
            AssignIds(drawing, stored.LastModified);
            var place = Stored("Location").FirstOrDefault(s => s.Dto.Id == drawing.Location?.Id)?.Dto as Location_DTO;
            return new Drawing_PDTO
            {
                Id = drawing.Id, Uuid = drawing.Uuid, Name = drawing.Name, Description = drawing.Description,
                Location = drawing.Location is null ? null : new Hierarchical_PDTO { Id = drawing.Location.Id, Name = place?.Name },
            };
        }
    }

    /// <summary>A case holds its work tickets as the work-ticket kind keeps them: the stored ticket replaces the case's copy.</summary>
    private void LinkTicket(WT_DTO ticket, DateTime now)
    {
        if (Stored("SR").FirstOrDefault(s => s.Dto.Id == ticket.Sr.Id && s.Deleted is null) is not { Dto: SR_DTO sr } stored)
            return;
        var tickets = sr.WorkTickets?.Where(t => t.Id != ticket.Id).ToList() ?? [];
        tickets.Add(ticket);
        sr.WorkTickets = tickets;
        stored.LastModified = now;
        if (sr is IHasLastModified changed)
            changed.LastModified = now;
    }

    /// <summary>
    /// Sets (assetId given) or removes the asset of a device (Device/SetAsset, Device/RemoveAsset): the asset
    /// moves to the transition's target state and, when removed, to the location and condition given; returns the device.
    /// </summary>
    public EntityWithId_DTO SetDeviceAsset(long? deviceId, long? assetId, long? transitionId, long? locationId, User_DTO by, bool remove, long? conditionId = null)
    {
        lock (gate)
        {
            StoredEntity device = Stored("Device").FirstOrDefault(s => s.Dto.Id == deviceId && s.Deleted is null)
                ?? throw new BadHttpRequestException($"Device {deviceId} not found", StatusCodes.Status404NotFound);
            var dto = (DeviceBase_DTO)device.Dto;
            long? id = remove ? dto.Asset?.Id ?? assetId : assetId;
            StoredEntity asset = Stored("Asset").FirstOrDefault(s => s.Dto.Id == id && s.Deleted is null)
                ?? throw new BadHttpRequestException($"Asset {id} not found", StatusCodes.Status404NotFound);
            var assetDto = (AssetBase_DTO)asset.Dto;
            DateTime now = DateTime.UtcNow;
            dto.Asset = remove ? null : new Asset_DTO { Id = asset.Dto.Id, ReferenceOnly = true };
            if (transitionId is long transition && StoredTransition(transition)?.Target is AssetState_DTO target)
                assetDto.State = target;
            if (remove && locationId is long location)
                assetDto.Location = new Location_DTO { Id = location, ReferenceOnly = true };
            if (conditionId is long condition)
                assetDto.ConditionCode = new AssetConditionCode_DTO { Id = condition, ReferenceOnly = true };
            dto.Updated = dto.LastModified = assetDto.LastModified = device.LastModified = asset.LastModified = now;
            dto.UpdatedBy = new User_DTO { Id = by.Id, ReferenceOnly = true };
            return device.Dto;
        }
    }

    /// <summary>The transition of that id in a stored state machine (or kept as its own kind), else null.</summary>
    private MachineTransition_DTO StoredTransition(long id)
    {
        MachineTransition_DTO found = null;
        foreach (StoredEntity stored in entities.Values.SelectMany(l => l))
            EntityGraph.Walk(stored.Dto, dto => found ??= dto is MachineTransition_DTO { Target: not null } t && t.Id == id ? t : null);
        return found;
    }

    /// <summary>A reference to the DTO, of the type of the one of its id a stored form holds (a revision is native or PDF), else of its own type.</summary>
    private T Reference<T>(T dto) where T : EntityWithId_DTO
    {
        EntityWithId_DTO held = dto;
        foreach (StoredEntity form in Stored("WorkForm"))
            EntityGraph.Walk(form.Dto, d => held = d is T { ReferenceOnly: false } && d.Id == dto.Id ? d : held);
        var reference = (T)Activator.CreateInstance(held.GetType());
        (reference.Id, reference.ReferenceOnly) = (dto.Id, true);
        return reference;
    }

    /// <summary>Adds a part kept as its own kind (a form task) to the list of its parent entity.</summary>
    public void Attach(string parentKind, long parentId, string list, EntityWithId_DTO child)
    {
        lock (gate)
        {
            StoredEntity parent = Stored(parentKind).FirstOrDefault(s => s.Dto.Id == parentId && s.Deleted is null)
                ?? throw new BadHttpRequestException($"{parentKind} {parentId} not found", StatusCodes.Status404NotFound);
            EntityGraph.AddTo(parent.Dto, list, child);
            parent.LastModified = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Does an edit of a part of an entity (a material usage of an update, …): merges the action's
    /// entity into the part with that id and returns the part.
    /// </summary>
    public EntityWithId_DTO ApplyToPart(string kind, long id, long partId, object action)
    {
        lock (gate)
        {
            StoredEntity stored = Stored(kind).FirstOrDefault(s => s.Dto.Id == id && s.Deleted is null)
                ?? throw new BadHttpRequestException($"{kind} {id} not found", StatusCodes.Status404NotFound);
            EntityWithId_DTO part = null;
            EntityGraph.Walk(stored.Dto, dto => part ??= dto.Id == partId && !dto.ReferenceOnly ? dto : null);
            if (part is null)
                throw new BadHttpRequestException($"{kind} {id} has no part {partId}", StatusCodes.Status404NotFound);
            if (EntityGraph.Get(action, "Entity") is EntityWithId_DTO sent)
                EntityGraph.Merge(part, sent);
            stored.LastModified = DateTime.UtcNow;
            AssignIds(stored.Dto, stored.LastModified);
            return part;
        }
    }

    /// <summary>The native form data of those ids that the stand-in holds (on its own or as a task's), with their values.</summary>
    public List<EntityWithId_DTO> NativeFormData(ICollection<long> ids)
    {
        var found = new Dictionary<long, EntityWithId_DTO>();
        lock (gate)
        {
            foreach (StoredEntity stored in entities.Values.SelectMany(l => l).Where(s => s.Deleted is null))
                EntityGraph.Walk(stored.Dto, dto => { if (dto is WorkFormNativeData_DTO { ReferenceOnly: false } data && ids.Contains(data.Id)) found.TryAdd(data.Id, data); });
        }
        return [.. found.Values];
    }

    // ---- files

    /// <summary>Keeps a file under a new id and returns its metadata with the SHA-512 digest.</summary>
    public FileMetaData_DTO AddFile(string name, string contentType, byte[] content)
    {
        lock (gate)
        {
            var file = new StoredFile { Id = ++lastId, Name = name, ContentType = contentType, Content = content, Digest = SHA512.HashData(content) };
            files[file.Id] = file;
            return Metadata(file);
        }
    }

    /// <summary>A file by its own id, or by the id of the entity part that holds it (update file, file value, drawing, …).</summary>
    public StoredFile File(long id)
    {
        lock (gate)
            return files.GetValueOrDefault(id) ?? (fileOfOwner.TryGetValue(id, out long fileId) ? files.GetValueOrDefault(fileId) : null);
    }

    private static FileMetaData_DTO Metadata(StoredFile file) => new()
    {
        Id = file.Id,
        Digest = file.Digest,
        OriginalName = file.Name,
        ContentType = file.ContentType,
        Size = file.Content.Length,
        LastModified = DateTime.UtcNow,
    };

    /// <summary>Device and PM tasks are kept as one kind, "Task", as the task downloads serve them; their own kinds name their types.</summary>
    private static readonly Dictionary<string, Type> TaskKinds = new(StringComparer.OrdinalIgnoreCase)
    {
        ["DeviceTask"] = typeof(DeviceTask_DTO), ["PMTask"] = typeof(PMTask_DTO),
    };

    private static bool Fits(string kind, EntityWithId_DTO dto) => !TaskKinds.TryGetValue(kind, out Type type) || type.IsInstanceOfType(dto);

    private List<StoredEntity> Stored(string kind)
    {
        kind = TaskKinds.ContainsKey(kind) ? "Task" : kind;
        if (!entities.TryGetValue(kind, out List<StoredEntity> list))
            entities[kind] = list = [];
        return list;
    }

    /// <summary>
    /// New parts (id 0 or below) get the id their uuid already has, else the next id; each part
    /// that holds an uploaded file's metadata is noted so the file downloads find it by the part's id.
    /// </summary>
    private void AssignIds(EntityWithId_DTO root, DateTime now)
    {
        EntityGraph.Walk(root, dto =>
        {
            string uuid = (dto as IHasUUID)?.Uuid;
            if (dto.Id <= 0)
            {
                dto.Id = uuid is not null && idsByUuid.TryGetValue(uuid, out long known) ? known : ++lastId;
                if (dto is IHasLastModified changed)
                    changed.LastModified = now;
            }
            if (uuid is not null)
                idsByUuid.TryAdd(uuid, dto.Id);
            foreach (PropertyInfo property in dto.GetType().GetProperties().Where(p => p.PropertyType == typeof(FileMetaData_DTO)))
            {
                if (property.GetValue(dto) is FileMetaData_DTO { Id: > 0 } metadata && files.TryGetValue(metadata.Id, out StoredFile file))
                {
                    fileOfOwner[dto.Id] = file.Id;
                    metadata.Digest ??= file.Digest;
                }
            }
        });
    }
}
