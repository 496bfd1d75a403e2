using UnityEngine;
using System;

public class MemoryManager : MonoBehaviour {
  WeakReference weakRef;
  float lastGCTime;

  void Update() {
    if(weakRef == null) {
      // Boxing the float puts a fresh heap object behind the weak reference; once unreachable, the
      // next collection clears it.
      weakRef = new WeakReference(1f);
    }
    else if(!weakRef.IsAlive) {
      // The time since the previous detected collection: the interval between two collections.
      var elapsed = Time.time - lastGCTime;
      if(elapsed < 1f) {        
        Debug.Log("GCed " + elapsed);
      }

      // Detection lags by up to one frame, so intervals are measured in frame-time granularity.
      lastGCTime = Time.time;
      weakRef = new WeakReference(0f);
    }
  }
}
