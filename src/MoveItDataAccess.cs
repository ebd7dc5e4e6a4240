using System;
using System.IO;
using System.Linq;
using CORE.RequestAndResponses;
using Renci.SshNet;

namespace Norneno.SyncSide
{
    /// <summary>
    /// MOVEit Transfer, reached over SFTP. The address is "host" or "host:port"; each node is a
    /// folder under the user's home folder.
    /// </summary>
    public class MoveItDataAccess
    {
        private readonly string _address;
        private readonly string _user;
        private readonly string _password;
        private SftpClient _client;

        /// <summary>
        /// Only keeps the address and credentials; IsOnline signs in.
        /// </summary>
        public MoveItDataAccess(string address, string user, string password)
        {
            _address = address;
            _user = user;
            _password = password;
        }

        private bool IsConnected => _client != null && _client.IsConnected;

        /// <summary>
        /// Connects and signs in; with logout set the connection is closed again after the check.
        /// </summary>
        public MessageResponse IsOnline(bool logout)
        {
            try
            {
                if (!IsConnected)
                {
                    var parts = (_address ?? "").Split(':');
                    _client = new SftpClient(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 22, _user, _password);
                    _client.Connect();
                }

                return MessageResponse.IsSuccessful();
            }
            catch (Exception ex)
            {
                return MessageResponse.HasFailed(ex.Message);
            }
            finally
            {
                if (logout)
                    Logout();
            }
        }

        /// <summary>
        /// Uploads the file into the node's folder. A failure that every further file would meet
        /// too (no connection, no folder) answers with a message starting with "StopError".
        /// </summary>
        public MessageResponse UploadFile(string filePath, string node)
        {
            if (!IsConnected)
                return MessageResponse.HasFailed("StopError: not signed in to MOVEit.");
            if (!_client.Exists(node))
                return MessageResponse.HasFailed($"StopError: MOVEit has no folder {node}.");

            try
            {
                using (var stream = File.OpenRead(filePath))
                    _client.UploadFile(stream, node + "/" + Path.GetFileName(filePath), true);
                return MessageResponse.IsSuccessful();
            }
            catch (Exception ex)
            {
                return MessageResponse.HasFailed($"Failed to upload {filePath} to MOVEit: {ex.Message}");
            }
        }

        /// <summary>
        /// Saves each file of the node's folder into the local folder, then deletes it on the server.
        /// </summary>
        public MessageResponse DownloadAndRemoveFiles(string node, string folder)
        {
            try
            {
                foreach (var file in _client.ListDirectory(node).Where(f => f.IsRegularFile).ToList())
                {
                    using (var stream = File.Create(Path.Combine(folder, file.Name)))
                        _client.DownloadFile(file.FullName, stream);
                    _client.DeleteFile(file.FullName);
                }

                return MessageResponse.IsSuccessful();
            }
            catch (Exception ex)
            {
                return MessageResponse.HasFailed($"Failed to download the MOVEit folder {node}: {ex.Message}");
            }
        }

        public void Logout()
        {
            if (IsConnected)
                _client.Disconnect();
            _client?.Dispose();
            _client = null;
        }
    }
}
