/*
 * Keeps a user-entered list of servers in memory, keyed by hostname, and stores it as a text file
 * with one tab-separated line per server: id, name, hostname, port. Load replaces the in-memory
 * list with what the file holds, and Save writes the whole list back. AddServer and RemoveServer
 * change only memory until Save is called. Names and hostnames are stripped of tabs and newlines
 * so they cannot break the line format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CompanionApp
{
  public class ExternalServersFile
  {
    public ExternalServersFile(string folder)
    {
      string filename = "external_servers.txt";
      // Adds a slash only when needed, so a folder of data becomes data/external_servers.txt.
      if (folder.EndsWith("/") || folder.EndsWith("\\"))
      {
        mFilePath = folder + filename;
      }
      else
      {
        mFilePath = folder + "/" + filename;
      }
      mDirectory = folder;
    }

    public void AddServer(ExternalServer toAdd)
    {
      // A server with an existing hostname replaces the earlier entry.
      IpToServer[toAdd.Hostname] = toAdd;
    }

    public void RemoveServer(ExternalServer toRemove)
    {
      IpToServer.Remove(toRemove.Hostname);
    }

    public void Load()
    {
      // Clearing first means a missing file leaves the list empty.
      IpToServer.Clear();
      TextReader openFileStream = null;
      if (!File.Exists(mFilePath))
      {
        CompanionApp.Get().Platform.DebugLog("Element in path didn't exist: " + mFilePath);
        return;
      }
      else
      {
        openFileStream = File.OpenText(mFilePath);
      }
      string readValue = "";
      while (true)
      {
        try
        {
          readValue = openFileStream.ReadLine();
        }
        catch (IOException e)
        {
          CompanionApp.Get().Platform.DebugLog("IOException in file: " + mFilePath + " with error " + e.Message);
          // Stops reading but keeps the servers already loaded.
          break;
        }
        if (readValue == null)
        {
          break;
        }

        var values = readValue.Split(sParamDelimiter);

        // Lines are skipped silently if they lack exactly four fields, have a non-numeric id or
        // port, or have an empty name or hostname.
        if (values.Count() == 4)
        {
          string name = Sanitized(values[1]);
          string hostname = Sanitized(values[2]);

          if (Int32.TryParse(values[0], out var id) &&
              Int32.TryParse(values[3], out var port))
          {
            if (name.Count() != 0 &&
                hostname.Count() != 0)
            {
              AddServer(new ExternalServer(name, hostname, id, port));
            }
          }
        }
      }
      openFileStream.Dispose();
    }

    public void Save()
    {
      StreamWriter stream = null;
      try
      {
        Directory.CreateDirectory(mDirectory);
        // This constructor overwrites any existing file, so the file ends up holding only the
        // current list.
        stream = new StreamWriter(mFilePath);

        foreach (var t in IpToServer.Values)
        {
          try
          {
            // For id 3, name Lab, hostname lab-pc and port 19132 this writes 3, tab, Lab, tab,
            // lab-pc, tab, 19132 and a newline.
            var data =
            string.Format("{0}{4}{1}{4}{2}{4}{3}{5}",
              t.Id, t.ServerName, t.Hostname, t.Port,
              sParamDelimiter, sServerDelimiter);

            stream.Write(data);
          }
          catch (IOException e)
          {
            CompanionApp.Get().Platform.DebugLog("Failed to save server: " + t.Hostname + " with error " + e.Message);
          }
        }
      }
      catch (IOException e)
      {
        CompanionApp.Get().Platform.DebugLog("Failed to save to file: " + mFilePath + " with error " + e.Message);
      }
      finally
      {
        if (stream != null)
        {
          stream.Dispose();
        }
      }
    }

    private static string Sanitized(string str)
    {
      return str.Trim().Replace(sParamDelimiter.ToString(), "").Replace(sServerDelimiter.ToString(), "");
    }

    public List<ServerFinder.KnownServer> KnownServers
    {
      get
      {
        // Builds a new list on each access, with one hostname and port pair per stored server.
        var list = new List<ServerFinder.KnownServer>();
        foreach (var t in IpToServer.Values)
        {
          list.Add(t.KnownServer);
        }
        return list;
      }
    }

    public class ExternalServer
    {
      public string ServerName { get; private set; }
      public string Hostname { get; private set; }
      public int Id { get; private set; }
      public int Port { get; private set; }

      public ServerFinder.KnownServer KnownServer
      {
        get
        {
          return new ServerFinder.KnownServer(Hostname, Port);
        }
      }

      public ExternalServer(string serverName, string hostname, int id, int port)
      {
        // Sanitizing here as well covers servers added directly through AddServer, not only loaded
        // ones.
        ServerName = Sanitized(serverName);
        Hostname = Sanitized(hostname);
        Id = id;
        Port = port;
      }
    }

    public Dictionary<string, ExternalServer> IpToServer { get; private set; } = new Dictionary<string, ExternalServer>();

    private string mFilePath;
    private string mDirectory;
    private const char sServerDelimiter = '\n';
    private const char sParamDelimiter = '\t';
  }
}
