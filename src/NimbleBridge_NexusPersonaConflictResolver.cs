/*
 * Wraps a native conflict-resolver handle, which SafeHandle releases once through the native
 * dispose call. Callers read the conflicting persona ids as a string array and each persona's
 * links as a dictionary built from a native JSON string. They then pass one chosen id to resolve
 * the conflict, or cancel it, and every call hands the wrapper itself to native code.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using SimpleJSON;

public class NimbleBridge_NexusPersonaConflictResolver : SafeHandle {
  [DllImport("NimbleCInterfaceNexus2")]
  private static extern void NimbleBridge_NexusPersonaConflictResolver_dispose(IntPtr wrapper);
  [DllImport("NimbleCInterfaceNexus2")]
  private static extern IntPtr NimbleBridge_NexusPersonaConflictResolver_getConflictedPersonaIds(NimbleBridge_NexusPersonaConflictResolver wrapper);
  [DllImport("NimbleCInterfaceNexus2")]
  private static extern string NimbleBridge_NexusPersonaConflictResolver_getConflictedPersonaLinks(NimbleBridge_NexusPersonaConflictResolver wrapper);
  [DllImport("NimbleCInterfaceNexus2")]
  private static extern void NimbleBridge_NexusPersonaConflictResolver_resolveConflict(NimbleBridge_NexusPersonaConflictResolver wrapper, string activePersonaId);
  [DllImport("NimbleCInterfaceNexus2")]
  private static extern void NimbleBridge_NexusPersonaConflictResolver_cancelConflictResolution(NimbleBridge_NexusPersonaConflictResolver wrapper);

  /// <summary>
  /// Starts from a zero handle with ownership set to true, then stores the native pointer, so
  /// ReleaseHandle runs for any non-zero handle.
  /// </summary>
  internal NimbleBridge_NexusPersonaConflictResolver(IntPtr handle) : base(IntPtr.Zero, true) {
    this.SetHandle(handle);
  }

  /// <summary>
  /// A zero handle counts as invalid, so ReleaseHandle is never called for it.
  /// </summary>
  public override bool IsInvalid {
    get { return handle == IntPtr.Zero; }
  }

  protected override bool ReleaseHandle() {
    NimbleBridge_NexusPersonaConflictResolver_dispose(handle);
    return true;
  }

  public string[] GetConflictedPersonaIds() {
    // Passing this lets the SafeHandle marshaler keep the handle alive for the duration of the
    // native call.
    var returnValue = MarshalUtility.ConvertPtrToStringArray(NimbleBridge_NexusPersonaConflictResolver_getConflictedPersonaIds(this),  MarshalUtility.MarshalType.ReturnValue);
    return returnValue;
  }

  public Dictionary<string, List<string>> GetConflictedPersonaLinks() {
    Dictionary<string, List<string>> linksDictionary = new Dictionary<string, List<string>>();
    // The JSON maps each persona id to an array of link strings, so {"a":["x","y"]} becomes a →
    // [x, y].
    var linksJSON = NimbleBridge_NexusPersonaConflictResolver_getConflictedPersonaLinks(this);
    // A null or empty string, or JSON whose root is not an object, yields an empty dictionary.
    if (linksJSON != null && linksJSON.Length > 0) {
      var jsonObject = JSONNode.Parse(linksJSON) as JSONObject;
      if (jsonObject != null) {
        foreach (var pair in jsonObject) {
          var linksList = new List<string>();
          foreach (var link in pair.Value as JSONArray) {
            linksList.Add(link.Value);
          }
          linksDictionary[pair.Key] = linksList;
        }
      }
    }
    return linksDictionary;
  }

  public void ResolveConflict(string activePersonaId) {
    NimbleBridge_NexusPersonaConflictResolver_resolveConflict(this, activePersonaId);
  }

  public void CancelConflictResolution() {
    NimbleBridge_NexusPersonaConflictResolver_cancelConflictResolution(this);
  }

}
