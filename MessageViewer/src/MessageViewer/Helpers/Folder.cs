/*
 * Resolves application and module locations and builds per-product folders under a given root,
 * creating them on demand. DataFolder and TempFolder compute their path on first access through
 * GetSpecificPath and cache it in static fields, so later reads reuse the cached path without
 * touching the disk. The normalize methods percent-escape the characters the platform rejects in
 * names or paths.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace MessageViewer.Helpers {
 public static class Folder {
  static string _app_data = null;
  static string _temp_folder = null;
  [DllImport("kernel32", CharSet = CharSet.Auto)]
   private static extern int GetModuleFileName (
   IntPtr hModule,
   System.Text.StringBuilder strFullPath,
   int nSize);
  
  [DllImport("kernel32", CharSet = CharSet.Auto)]
   private static extern IntPtr GetModuleHandle (
   string ModuleName);
  
  public static string GetApplicationFolder() {
   return Path.GetDirectoryName(Application.ExecutablePath);
  }

  public static string GetApplicationPath() {
   return Application.ExecutablePath;
  }

  /// <summary>
  /// GetModuleHandle only finds a module already loaded in this process. The 1024-character buffer
  /// receives its full file name, and only the directory part is returned.
  /// </summary>
  public static string GetModulePath(string module) {
   // Получаем указатель на модуль
   IntPtr hModule = GetModuleHandle(module);

   // Имя модуля возвращается в эту строку
   System.Text.StringBuilder strPathName = new System.Text.StringBuilder(1024);

   // Получаем полный путь к DLL модулю
   GetModuleFileName(hModule, strPathName, 1024);
   return Path.GetDirectoryName(strPathName.ToString());
  }

  public static string DataFolder {
   get {
    if(String.IsNullOrEmpty(_app_data))
     _app_data = GetSpecificPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), true);
    return _app_data;
   }
  }


  public static string TempFolder {
   get {
    if(String.IsNullOrEmpty(_temp_folder))
     _temp_folder = GetSpecificPath(Path.GetTempPath(), true);
    return _temp_folder;
   }
  }

  /// <summary>
  /// Yields root\CompanyName\ProductName, taking both names from the application, and creates the
  /// final folder when create is true.
  /// </summary>
  public static string GetSpecificPath(string root, bool create) {
   string dp=Path.Combine(root, Application.CompanyName);
   dp = Path.Combine(dp, Application.ProductName);
   if(create && !Directory.Exists(dp)) {
    Directory.CreateDirectory(dp);
   }
   return dp;
  }

  static string _NormalizeFilePath(string src, char[] invalid) {
   string dest = String.Empty;
   for (int i=0; i < src.Length; i++)
   {
    char ch = src[i];
    string strReplacement = null;
    foreach (char ich in invalid)
    {
     if(ch == ich)
     {
      // Each invalid character becomes % plus its code as two or more uppercase hex digits; if ':'
      // is in the set, "a:b" becomes "a%3Ab".
      strReplacement = "%"+((int)ch).ToString("X2");
      break;
     }
    }
    if (strReplacement==null) dest+=ch;
    else {
     dest += strReplacement;
    }
   }
   return dest;
  }

  public static string NormalizeFileName(string filename) {
   return _NormalizeFilePath(filename, Path.GetInvalidFileNameChars());
  }

  public static string NormalizePath(string path) {
   return _NormalizeFilePath(path, Path.GetInvalidPathChars());
  }
 }
}
