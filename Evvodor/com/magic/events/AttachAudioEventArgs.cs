/*
 * Event data that passes the path of an audio file to attach.
 */
using System;

namespace evranex.com.magic.events {
  public class AttachAudioEventArgs : EventArgs {
    public string AudioPath;
  }
}
