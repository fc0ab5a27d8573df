// Stand-in for Plugin.Permissions (not served here): the phone's permission store. A request
// opens a prompt that the person at the host answers; the answer is kept in permissions.txt in
// the app's data folder. As on Android, a rationale is due once a request was denied.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Stubs;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage, Speech, LocationAlways, LocationWhenInUse, MediaLibrary }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionStore();
    }

    internal class PermissionStore : IPermissions
    {
        private static string FilePath { get { return Path.Combine(Phone.DataFolder, "permissions.txt"); } }

        private static Dictionary<Permission, PermissionStatus> Load()
        {
            var store = new Dictionary<Permission, PermissionStatus>();
            if (File.Exists(FilePath))
            {
                foreach (var line in File.ReadAllLines(FilePath).Select(l => l.Split('=')).Where(p => p.Length == 2))
                    store[(Permission)System.Enum.Parse(typeof(Permission), line[0])] = (PermissionStatus)System.Enum.Parse(typeof(PermissionStatus), line[1]);
            }
            return store;
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(Load().TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            // Any stored Denied gives true here. Android gives false once the person has chosen
            // not to be asked again.
            return Task.FromResult(Load().TryGetValue(permission, out var status) && status == PermissionStatus.Denied);
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                var granted = await Phone.Show(new Prompt { Title = "Permission", Message = "Allow the app access to " + permission + "?", OkText = "Allow", CancelText = "Deny" }).Answer;
                var store = Load();
                store[permission] = results[permission] = granted ? PermissionStatus.Granted : PermissionStatus.Denied;
                File.WriteAllLines(FilePath, store.Select(p => p.Key + "=" + p.Value));
            }
            return results;
        }
    }
}
