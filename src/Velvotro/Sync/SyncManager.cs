/*
 * Brings the local icon database up to the server's latest revision. Run compares the server
 * description with the locally stored revision number, then downloads each missing revision in
 * ascending order. It applies each revision's create, update and delete changes to local storage
 * and records the revision number, then saves the indexes once at the end. The static IsRunning
 * flag is shared across instances and acts as a stop signal: clearing it mid-run makes the loops
 * stop at their next check. Change payloads are mapped onto Icon fields, and SVG text is
 * normalised by ForcedFixSvg before it is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Extensions;
using Velvotro.Core.Model;
using Velvotro.Repository;
using Newtonsoft.Json;

namespace Velvotro.Sync
{
    public class SyncManager:IDisposable
    {
        /// <summary>
        /// This is static and can be set from outside. It is true for the duration of an update and
        /// checked between changes and between revisions, so setting it to false elsewhere stops
        /// the sync at the next check.
        /// </summary>
        public static bool IsRunning { get; set; } = false;
        
        /// <summary>
        /// This is null until the first update begins and is replaced at the start of each update.
        /// It completes with true on a normal finish or a stop, and with false when the update
        /// throws.
        /// </summary>
        public static TaskCompletionSource<bool> CompletionSource { get; private set; }

        public SyncManager(NewIconsRepository repo = null)
        {
             // The local storage constructor loads the icon index synchronously, so constructing a
             // manager blocks and can throw.
             _localStorage  = new SyncLocalStorage(repo);
             _remoteStorage = new SyncRemoteStorage();
        }

        // Проверка истечения интервала
        public static bool IsRun()
        {
            var settings = Settings.Load<SyncSettings>();
            
            // This is the minimum gap in hours between launches. For example, a last launch 10
            // hours ago gives 10 < 18, so the method returns false.
            var interval = 18;
            if ((DateTime.UtcNow - settings.LastLaunch).TotalHours < interval)
            {
                return false;
            }

            // When the check passes, the new launch time is written to the loaded settings object.
            settings.LastLaunch = DateTime.UtcNow;
            return true;
        }
        
        /// <summary>
        /// Every failure is logged and swallowed, so awaiting Run never throws. Outcomes show only
        /// in the log or, once an update has started, through CompletionSource.
        /// </summary>
        public async Task Run()
        {
            try
            {
                Icons8Core.Log.Debug("Start of database sync");
                await OnRun();
                Icons8Core.Log.Debug("Database was successfully synced");
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failure to sync database");
            }
        }

        private async Task OnRun()
        {
            // IsNeedToUpdate also fills _databaseInfo and both revision numbers, which every later
            // step reads, so it must run first.
            if (!IsNeedToUpdate())
            {
                return;
            }

            IsRunning = true;
            // A new source per update means waiters must read the property after the update has
            // started.
            CompletionSource = new TaskCompletionSource<bool>();
            try
            {
                await UpdateLocalDatabase();
            }
            catch
            {
                // On failure the flag is cleared and waiters receive false before the exception
                // goes up to Run.
                IsRunning = false;
                CompletionSource.TrySetResult(false);
                throw;
            }
            // This is skipped when the run was stopped. A stop noticed between changes saves the
            // indexes inside OnApplyRevision instead.
            if (IsRunning)
            {
                _localStorage.SaveIconsIndex();
            }

            IsRunning = false;
            // TrySetResult leaves a source that a stop has already completed with its first
            // result.
            CompletionSource?.TrySetResult(true);
        }
        
        // Необходимость обновить БД
        public bool IsNeedToUpdate()
        {
            // Получаем описание БД с сервера
            Icons8Core.Log.Debug("Receiving a database description");
            // This is a network call; a failure here reaches Run before IsRunning is set or
            // CompletionSource is created.
            _databaseInfo = _remoteStorage.GetDescription();
            _remoteRevision = _databaseInfo.LastRevision;
            Icons8Core.Log.Debug("Database description was successfully received");
            Icons8Core.Log.Debug("Last revision on remote: " + _databaseInfo.LastRevision);

            // Получаем версию БД на клиенте
            _localRevision = _localStorage.GetRevision();
            Icons8Core.Log.Debug("Last revision on local: " + _localRevision);

            // Если версия клиентской БД меньше, то обновляем ее
            if (_localRevision < _remoteRevision)
            {
                Icons8Core.Log.Debug("Need to update local database");
                return true;    
            }

            // A local number equal to or above the remote one means there is nothing to do.
            Icons8Core.Log.Debug("Not necessary to update");
            return false;
        }

        private readonly SyncLocalStorage _localStorage;
        private readonly SyncRemoteStorage _remoteStorage;
        /// <summary>
        /// IsNeedToUpdate captures both revision numbers, and the range between them decides which
        /// revisions are fetched.
        /// </summary>
        private int _localRevision;
        private int _remoteRevision;
        /// <summary>
        /// OnGetRevision uses this to look up each revision's download URL.
        /// </summary>
        private DatabaseInfo_v2 _databaseInfo;

        // Обновляем локальную БД
        private async Task UpdateLocalDatabase()
        {
            try
            {
                Icons8Core.Log.Debug($"Need to update {_remoteRevision - _localRevision} revisions");
                await OnUpdateLocalDatabase();
                Icons8Core.Log.Debug("Local database was successfully updated");
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failure to update local database");
                throw;
            }
        }

        // Получаем и накатываем все ревизии:
        //    - текущая версия локальной БД меньше, чем версия на сервере
        private async Task OnUpdateLocalDatabase()
        {
            // Revisions are numbered consecutively: local 5 and remote 8 give a count of 3 and the
            // IDs 6, 7 and 8.
            var revisionsCount = _remoteRevision - _localRevision;
            if (revisionsCount == 0)
                return;

            var revisionIds = Enumerable.Range(_localRevision + 1, revisionsCount).ToArray();

            // Revisions are applied strictly in ascending order. A failed revision rethrows from
            // SetupRevision, which ends the loop and leaves the later revisions unapplied.
            foreach (var revisionId in revisionIds)
            {
                await SetupRevision(revisionId);
                // A stop request ends the loop after the current revision, and the next run starts
                // from the stored revision number.
                if (!IsRunning)
                {
                    break;
                }
            }
        }

        // Получаем с сервиса ревизию
        // и накатываем ее в БД клиента
        private async Task SetupRevision(int revisionID)
        {
            try
            {
                Icons8Core.Log.Debug("Setup revision " + revisionID);
                await OnSetupRevision(revisionID);
                Icons8Core.Log.Debug($"Revision {revisionID} was successfully setup");
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failure to setup revision " + revisionID);
                throw;
            }
        }

        private async Task OnSetupRevision(int revisionID)
        {
            // The download is synchronous even though the surrounding chain is async.
            var revision = GetRevision(revisionID);
            await ApplyRevision(revision);
            // A stopped revision is not recorded, so the next run fetches it again.
            if (!IsRunning)
                return;
            
            SaveMeta(revision);
        }

        // Сохраняем мета информацию
        private void SaveMeta(DatabaseRevision_v2 revision)
        {
            // Failures are logged and not rethrown, so a revision whose number could not be stored
            // still counts as done, and the loop moves on.
            try
            {
                Icons8Core.Log.Debug("Saving meta information");
                OnSaveMeta(revision);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failure to save meta information");
            }
        }

        private void OnSaveMeta(DatabaseRevision_v2 revision)
        {
            _localStorage.SaveMetaInfo(revision.ID);
        }

        private DatabaseRevision_v2 GetRevision(int revisionID)
        {
            try
            {
                var revision = OnGetRevision(revisionID);
                Icons8Core.Log.Debug($"Revision {revisionID} downloaded");
                return revision;
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, $"Failure to download revision {revisionID}");
                throw;
            }
        }

        // Получение ревизии с сервера
        private DatabaseRevision_v2 OnGetRevision(int revisionID)
        {
            // Single throws if the description has no entry or more than one entry for this ID,
            // which fails the whole update.
            var revisionInfo = _databaseInfo.Revisions.Single(r => r.ID == revisionID);
            var revision = _remoteStorage.GetRevision(revisionInfo.Url);
            // The revision JSON has no ID, so it is filled from the requested number.
            revision.ID = revisionID;
            return revision;
        }

        // Обработка ревизии
        private async Task ApplyRevision(DatabaseRevision_v2 revision)
        {
            try
            {
                Icons8Core.Log.Debug("Apply revision " + revision.ID);
                // Failed changes are counted rather than thrown; only a failure outside the
                // per-change handler reaches the catch below.
                var errors = await OnApplyRevision(revision);

                if (errors == 0)
                {
                    Icons8Core.Log.Debug($"Revision {revision.ID} was successfully applied");
                }
                else
                {
                    Icons8Core.Log.Debug($"Revision {revision.ID} was applied with {errors} errors");
                }
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failure to apply revision " + revision.ID);
                throw;
            }
        }

        private async Task<int> OnApplyRevision(DatabaseRevision_v2 revision)
        {
            var errorsSum = 0;
            
            // A null Changes array throws here, outside the per-change try, and fails the
            // revision.
            foreach (var change in revision.Changes)
            {
                try
                {
                    // This stop check runs before each change. On a stop, the indexes are saved,
                    // waiters are released with true, and the error count so far is returned.
                    if (!IsRunning)
                    {
                        _localStorage.SaveIconsIndex();
                        CompletionSource?.TrySetResult(true);
                        return errorsSum;
                    }

                    await ApplyChange(change);
                }
                catch
                {
                    // A failed change is counted and skipped; the rest of the revision continues,
                    // and the revision is still recorded afterwards.
                    errorsSum++;
                }
            }

            return errorsSum;
        }

        // Накат изменений
        private async Task ApplyChange(DatabaseRevision_v2.Change change)
        {
            try
            {
                OnApplyChange(change);
                // There is a pause of at least 10 ms per change, so a revision with 1000 changes
                // takes at least 10 seconds. After ConfigureAwait(false), the loop may continue on
                // a thread-pool thread.
                await Task.Delay(10).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, $"Failure to apply change {change.Action} for icon {change.IconID}");
                throw;
            }
        }
        
        private void OnApplyChange(DatabaseRevision_v2.Change change)
        {
            switch (change.Action)
            {
                case "create":
                    ActionCreate(change);
                    break;
                case "update":
                    ActionUpdate(change);
                    break;
                case "delete":
                    ActionDelete(change);
                    break;
                // Unknown actions are only logged; they do not count as errors.
                default:
                    Icons8Core.Log.Warning("Unaccounted action: " + change.Action);
                    break;
            }
        }

        // Удаление записи об иконке
        private void ActionDelete(DatabaseRevision_v2.Change change)
        {
            _localStorage.DeleteIcon(change.IconID);
        }

        // Обновление данных об иконке
        private void ActionUpdate(DatabaseRevision_v2.Change change)
        {
            // An update needs an existing icon; if the icon is missing, this throws and
            // OnApplyRevision counts it as an error.
            var icon = _localStorage.GetIcon(change.IconID);
            if (icon == null)
                throw new ArgumentException("Icon " + change.IconID + " not found");

            // The cast yields null when the payload was a JSON object rather than an array, and
            // the loop below then throws.
            var data = change.Data as DatabaseRevision_v2.DataUpdate;
            var isSvgChanged = false;
            foreach (var operation in data.Operations)
            {
                ExecuteOperation(icon, operation, ref isSvgChanged);
            }

            // Save is called only when some operation touched the files field.
            if (isSvgChanged)
            {
                _localStorage.Save(icon);
            }
        }

        // Выполняем одну операцию над иконкой
        private void ExecuteOperation(Icon icon, DatabaseRevision_v2.DataUpdate.Operation operation, ref bool isSvgChanged)
        {
            // Operation names follow JSON Patch; unknown types are logged and skipped without
            // counting as errors.
            switch (operation.Type)
            {
                case "replace":
                    ExecuteOperationReplace(icon, operation, ref isSvgChanged);
                    break;
                case "remove":
                    ExecuteOperationRemove(icon, operation, ref isSvgChanged);
                    break;
                case "add":
                    ExecuteOperationAdd(icon, operation, ref isSvgChanged);
                    break;
                default:
                    Icons8Core.Log.Warning("Undefined operation type " + operation.Type + " for icon " + icon.Id);
                    break;
            }
        }

        // Add operation
        private void ExecuteOperationAdd(Icon icon, DatabaseRevision_v2.DataUpdate.Operation operation, ref bool isSvgChanged)
        {
            // Paths are slash-separated with a leading slash, so "/tags/3" splits into "", "tags"
            // and "3", and the field is element 1. A path with no slash yields "-", which matches
            // no case.
            var value = operation.Value?.ToString();
            var path = operation.Path.Split('/');
            var field = path.Length > 1 ? path[1] : "-";

            var index = -1;
            if (path.Length > 2)
            {
                // TryParse sets the index to 0 on a non-numeric segment, so "/tags/-" gives 0 and
                // passes the check below.
                int.TryParse(path[2], out index);
            }

            switch (field)
            {
                case "tags":
                {
                    if (icon.Tags == null)
                    {
                        icon.Tags = new string[0];
                    }

                    // The tag is appended at the end rather than at the given index. It is skipped
                    // if the list already holds the exact value; the duplicate check uses the
                    // value as given, but the stored tag is lowercased.
                    if (index > -1 && !icon.Tags.Contains(value))
                    {
                        var list = icon.Tags.ToList(); 
                        list.Add(value?.ToLower());
                        icon.Tags = list.ToArray();  
                    }
                    
                } break;
                
                case "files":
                { 
                    isSvgChanged = true; 
                    // Only the simplified SVG is set here, without FixSvg. Any other files path
                    // still marks the icon for saving.
                    if (operation.Path == "/files/svg.simplified")
                    {
                        icon.SvgS = value;
                    }
                    
                } break;

                case "subcategories":
                { } break;
            }
        }
        
        // Removed operation
        private void ExecuteOperationRemove(Icon icon, DatabaseRevision_v2.DataUpdate.Operation operation, ref bool isSvgChanged)
        {
            var path = operation.Path.Split('/');
            var field = path.Length > 1 ? path[1] : "-";

            var index = -1;
            if (path.Length > 2)
            {
                int.TryParse(path[2], out index);
            }

            switch (field)
            {
                case "tags":
                {
                    // A path with no index segment keeps -1 and changes nothing, and so does an
                    // index past the end, such as 5 on three tags. A non-numeric segment parses to
                    // 0 and removes the first tag.
                    if (icon.Tags == null || index <= -1 || icon.Tags.Length <= index)
                        break;

                    var list = icon.Tags.ToList(); 
                    list.RemoveAt(index);
                    icon.Tags = list.ToArray();
                    
                } break;
                
                case "files":
                { 
                    isSvgChanged = true; 
                    // Only the exact path /files/svg.simplified clears a field. Other files paths
                    // leave the icon unchanged but still mark it for saving.
                    if (path.Length == 3 && path[2] == "svg.simplified")
                    {
                        icon.SvgS = null;
                    }
                    
                } break;

                case "subcategories":
                { } break;
            }
            
        }
        
        // Обрабатываем операцию "Replace"
        private void ExecuteOperationReplace(Icon icon, DatabaseRevision_v2.DataUpdate.Operation operation, ref bool isSvgChanged)
        {
            var value = operation.Value?.ToString();
            var path = operation.Path.Split('/');
            var field = path.Length > 1 ? path[1] : "-";

            var index = -1;
            if (path.Length > 2)
            {
                // Here the index comes from the last segment, and only when that segment is all
                // digits; otherwise it stays -1.
                if (path.Last().All(ch => char.IsDigit(ch)))
                {
                    int.TryParse(path.Last(), out index);
                }
            }

            switch (field)
            {
                case "canonical_name":
                    icon.Name = value;
                    break;

                case "platform":
                    icon.Platform = value.ParsePlatformCode();
                    break;

                case "category":
                    icon.Category = value;
                    break;
                
                case "created":
                    // The value is a Unix time in text; a null or non-numeric value throws, and
                    // the change counts as an error.
                    icon.CreatedDate = long.Parse(value).FromUnixTime();
                    break;

                case "popularity":
                    // As with created, a null or non-numeric value throws and counts as an error.
                    icon.Popularity =  int.Parse(value);
                    break;

                case "tags":
                {
                    if (index <= -1 || icon == null || icon.Tags == null || icon.Tags.Length <= index)
                        break;

                    // The tag is replaced in place within the existing array, lowercased.
                    icon.Tags[index] = value?.ToLower();
                } break;

                case "files":
                { 
                    isSvgChanged = true; 
                    if (operation.Path == "/files/svg")
                    {
                        // Replaced SVG text goes through FixSvg, unlike the simplified SVG set by
                        // an add operation.
                        icon.Svg = FixSvg(value);
                    }
                    else if(operation.Path == "/files/svg.simplified")
                    {
                        icon.SvgS = FixSvg(value);
                    }
                    else
                    {
                        Icons8Core.Log.Warning("Undefined operation path " + operation.Path + " for icon " + icon.Id);
                    }
                    
                } break;

                case "subcategories":
                {
                    if (value == null)
                    {
                        icon.SubCategory = null;
                        break;
                    }
                    
                    // Text that does not start with a brace is taken as the subcategory itself.
                    if (!value.TrimStart().StartsWith("{"))
                    {
                        icon.SubCategory = value;
                        break; // Одинарная строка
                    }

                    var dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                    // A JSON object maps categories to subcategories: the entry for the icon's
                    // category wins, otherwise the first entry is used. For example,
                    // {"a":"x","b":"y"} gives "y" for category "b" and "x" for category "c"; an
                    // empty object gives null.
                    icon.SubCategory = dic.ContainsKey(icon.Category ?? "") ? dic[icon.Category] : dic.FirstOrDefault().Value;
                    
                } break;
            }
        }

        private void ActionCreate(DatabaseRevision_v2.Change change)
        {
            var icon = new Icon();
            var data = change.Data as DatabaseRevision_v2.DataCreate;
            icon.Id = data.IconID; 
            icon.Name = data.Name; 
            icon.Category = data.Category;
            // This applies the same selection as the subcategories replace operation: the entry
            // for the icon's category first, then the first entry. A null map gives a null
            // subcategory.
            icon.SubCategory = data.SubCategories == null ? null :  
                data.SubCategories.TryGetValue(icon.Category ?? "", out var cat) 
                    ? cat : data.SubCategories.FirstOrDefault().Value;  
            icon.CreatedDate = data.Created.FromUnixTime(); 
            icon.Platform = data.Platform.ParsePlatformCode();
            icon.Popularity = data.Popularity; 
            // Tags are lowercased on creation; a null tag list stays null.
            icon.Tags = data.Tags?.Select(x => x.ToLower())?.ToArray(); 
            // The files object must be present, or this throws and the change counts as an error;
            // the simplified SVG is optional.
            icon.Svg = FixSvg(data.Svg.Svg); 
            if (data.Svg.SvgSimplified != null)
            {
                icon.SvgS = FixSvg(data.Svg.SvgSimplified);
            }
            // The icon is added only after every field is set, so a failure above adds nothing.
            _localStorage.Add(icon);
        }

        public string FixSvg(string svg)
        {
            return ForcedFixSvg(svg);
        }

        /// <summary>
        /// This strips markup declarations such as DOCTYPE. The lazy match stops at the first
        /// closing bracket, and without Singleline it does not span line breaks.
        /// </summary>
        public static Regex DocTypeRegex = new Regex(@"<!.+?>", RegexOptions.Compiled);
        /// <summary>
        /// This strips processing instructions such as the XML declaration.
        /// </summary>
        public static Regex XmlTagRegex = new Regex(@"<\?.+?>", RegexOptions.Compiled);
        /// <summary>
        /// This removes title elements that sit on a single line.
        /// </summary>
        public static Regex TitleTagRegex = new Regex(@"<title>.+?<\/title>", RegexOptions.Compiled);
        
        public static string ForcedFixSvg(string svg)
        {
            try
            {
                // First this undoes escaping left in text that arrived JSON-encoded: literal
                // backslash-r, backslash-n and backslash-t pairs are dropped, and escaped quotes
                // are restored.
                svg = svg.Replace("\\r", "")
                    .Replace("\\n", "")
                    .Replace("\\t", "")
                    .Replace("\\\"", "\"")
                    .Trim();

                // A value wrapped in quotes, as a serialized string would be, loses one quote at
                // each end.
                if (svg.StartsWith("\""))
                {
                    svg = svg.Substring(1);
                }

                if (svg.EndsWith("\""))
                {
                    svg = svg.Remove(svg.Length - 1);
                }

                svg = svg.Trim();
                
                // This strips a fixed set of attributes and shortens six-digit black and white
                // colours, spacing around path commands and tag ends. The namespace declarations
                // removed here are added back below only when needed.
                svg = svg.Replace(@" xmlns=""http://www.w3.org/2000/svg""", "")
                    .Replace(@" xmlns:xlink=""http://www.w3.org/1999/xlink""", "")
                    .Replace(@"fill-opacity:1;", "")
                    .Replace(@"stroke-opacity=""1""", "")
                    .Replace(@"stroke-miterlimit:10;", "")
                    .Replace(@" fill-opacity=""1""", "")
                    .Replace(@" stroke-opacity:1;", "")
                    .Replace(@" stroke-miterlimit=""10""", "")
                    .Replace(@" id=""surface1""", "")
                    .Replace(@" id=""Layer_1""", "")
                    .Replace(@" data-name=""Layer 1""", "")
                    .Replace(@" version=""1.1""", "")
                    .Replace(@" version=""1.0""", "")
                    .Replace(@" xml:space=""preserve""", "")
                    .Replace(@" overflow=""visible""", "")
                    .Replace(@" font-family=""Bitstream Vera Sans""", "")
                    .Replace("\"#000000\"", "\"#000\"")
                    .Replace("\"#FFFFFF\"", "\"#FFF\"")
                    .Replace("\"#ffffff\"", "\"#fff\"")
                    .Replace(":#000000;", ":#000;")
                    .Replace(":#FFFFFF;", ":#FFF;")
                    .Replace(":#ffffff;", ":#fff;")
                    .Replace(" l ", "l")
                    .Replace(" L ", "L")
                    .Replace("\"M ", "\"M")
                    .Replace(" Z\"", "Z\"")
                    .Replace(" C ", "C")
                    .Replace(" c ", "c")
                    .Replace(" />", "/>")
                    .Replace(" >", ">")
                    .Replace(" \"/>", "\"/>")
                    .Replace(@" style="" """, "")
                    ;

                svg = DocTypeRegex
                    .Replace(svg, "");

                svg = XmlTagRegex.Replace(svg, "");

                svg = TitleTagRegex.Replace(svg, "");
                
                if (svg.Contains("<style>"))
                {
                    svg = svg.Replace("<style>", "<style type=\"text/css\">");
                    // With an embedded style sheet, class names lose the hyphen after cls, so
                    // cls-1 becomes cls1. This covers both the rules and the class attributes,
                    // because the replace runs over the whole text.
                    svg = svg.Replace("cls-", "cls");
                }

                if (svg.Contains("xlink:"))
                {
                    // This matches only an opening "<svg " followed by a space, as does the
                    // namespace step below.
                    svg = svg.Replace("<svg ", "<svg xmlns:xlink=\"http://www.w3.org/1999/xlink\" ");
                }

                if (svg.Contains("<style") || svg.Contains(" style=\""))
                {
                    // The default SVG namespace is put back only for documents that use styles.
                    svg = svg.Replace("<svg ", "<svg xmlns=\"http://www.w3.org/2000/svg\" ");
                }
                
                // Real line breaks become spaces, and each pass halves runs of spaces, so up to 16
                // spaces collapse to one; for example, 5 spaces become 3, then 2, then 1.
                svg = svg
                    .Replace("\r", "")
                    .Replace("\t", "")
                    .Replace("\n", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("> <", "><")
                    .Trim();
                
                return svg;
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to fix SVG");
                // On failure, the text is returned as far as it was processed; a null input throws
                // on the first Replace and comes back null.
                return svg;
            }    
        }

        public void Dispose()
        {
            // Disposing the local storage also disposes its repository, including one passed to
            // the constructor.
            _localStorage.Dispose();
        }
    }
}
