/*
 * Appends lines to a log file named after the product, placed beside the executable, but only
 * while On is true. The first time On is set, to either value, it fixes that path. Each write
 * opens the file in append mode and closes it again, and any failure is swallowed.
 */
#define DEBUG

using System;
using System.Windows.Forms;
using System.IO;

namespace MessageViewer.Helpers {
 public static class Debug {
  static bool _on = false;
  static string _path = "";
   
  public static bool On {
   get {return _on;}
   set {
    if(String.IsNullOrEmpty(_path))
     _path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Application.ProductName + ".log");
    _on = value;
   }
  }
  
  public static void WriteLine() {
   WriteLine("", true);
  }
  
  public static void WriteLine(string text) {
   WriteLine(text, true);
  }

  public static void WriteLine(string text, bool use_prefix) {
   if(_on) {
    try{
     string data = "";
     if(use_prefix) {
      // Frame 1 is the method that called this overload.
      System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(1, true);
      data += sf.GetMethod().ReflectedType.Name + "." + sf.GetMethod().Name;
      if(!String.IsNullOrEmpty(text))
       data += ": ";
     }
     FileStream stream = File.Open(_path, FileMode.Append, FileAccess.Write);
     StreamWriter sw = new StreamWriter(stream);
     sw.WriteLine(data + text);
     sw.Close();
    } catch {
    }
   }
  }
 }
}
