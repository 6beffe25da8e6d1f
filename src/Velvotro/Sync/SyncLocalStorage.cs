/*
 * Wraps a NewIconsRepository for the sync process, forwarding icon reads and writes, the index
 * saves and the stored revision number. Every forwarding method that has a handler logs the
 * failure with the icon ID or revision number and then rethrows, so callers still see the
 * exception. The constructor loads the icons index synchronously before any other call can be
 * made. Dispose disposes the repository, whether it was injected or created here.
 */
using System;
using Velvotro.Core;
using Velvotro.Core.Model;
using Velvotro.Repository;

namespace Velvotro.Sync
{
    public class SyncLocalStorage:IDisposable
    {
        private readonly NewIconsRepository _repository;

        public SyncLocalStorage(NewIconsRepository repo = null)
        {
            // With no repository injected, a default one is built over three store files.
            _repository = repo ?? new NewIconsRepository("FullIconsIndex.ldb", "FullIconsSearchIndex.ldb", "FullIcons.ldb");
            try
            {
                // Blocks until the index has loaded; because of Wait, a failure arrives wrapped in
                // an AggregateException.
                _repository.LoadIconsIndex().Wait();
            }
            catch
            {
                // On failure, only a repository created here is disposed. An injected one is left
                // to the caller, since no instance will exist to dispose it later.
                if (repo == null)
                    _repository.Dispose();
                throw;
            }
        }

        // Получить текущую версию БД
        public int GetRevision()
        {
            try
            {
                return _repository.GetRevision();
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failed to get local database version");
                throw;
            }
        }

        public void SaveIconsIndex()
        {
            // Writes the icons index first and then the search index.
            _repository.SaveIconsIndex();
            _repository.SaveIconsSearchIndex();    
        }

        public void Add(Icon icon)
        {
            try
            {
                _repository.Add(icon);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, $"Failed to add icon {icon.Id}");
                throw;
            }
        }

        public void Save(Icon icon)
        {
            try
            {
                _repository.Save(icon);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, $"Failed to save icon {icon.Id}");
                throw;
            }
        }

        // Получаем иконку из БД
        public Icon GetIcon(string iconID)
        {
            try
            {
                return _repository.GetIcon(iconID);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, $"Failed to get icon {iconID}");
                throw;
            }
        }

        // Удаляем иконку из БД
        public void DeleteIcon(string iconID)
        {
            try
            {
                _repository.DeleteIcon(iconID);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, $"Failed to delete icon {iconID}");
                throw;
            }
        }

        // Сохраняем номер версии
        public void SaveMetaInfo(int revisionID)
        {
            try
            {
                // SyncManager calls this after each applied revision, so the stored number
                // advances one revision at a time.
                _repository.SetRevision(revisionID);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, $"Failure to set revision ID {revisionID}");
                throw;
            }
        }

        public void Dispose()
        {
            // This also disposes a repository that was passed to the constructor.
            _repository.Dispose();
        }
    }
}
