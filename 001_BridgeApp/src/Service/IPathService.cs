/*
 * Maps a file name to its storage path, returned as a string.
 */
using System;

namespace BridgeApp.Service
{
    public interface IPathService
    {
        string GetStoragePath(String file);
    }
}
