/*
 * Event data carrying annotation text, the response function name and its property type.
 */
using System;
using evranex.com.magic.enums;

namespace evranex.com.magic.events {
  public class AnnotationResponseEventArgs : EventArgs {
    public String Data { get; set; }
    public String ResponseFunction { get; set; }
    public JSPropertyType DataType { get; set; }
  }
}
