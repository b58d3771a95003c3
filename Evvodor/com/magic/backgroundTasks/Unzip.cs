/*
 * Extracts a zip archive into a destination folder described by the task data, overwriting
 * existing files. Entries that would resolve outside that folder are skipped. Once extraction
 * finishes, the archive can be deleted, and the completion handler is invoked with no arguments.
 */
namespace evranex.com.magic.backgroundTasks
{
    using Ionic.Zip;
    using evranex.com.magic.vo.backgroundTasks;
    using System;
    using System.ComponentModel;
    using System.IO;

    class Unzip : BackgroundTask<UnzipTaskVO>
    {
        public Unzip() : base()
        {           
        }

        protected override void Execute(BackgroundWorker worker, DoWorkEventArgs e)
        {
            string pathToFile = this._objData.ZipFilePath.ToString();
            string destination = this._objData.UnzipPath.ToString();
            bool deleteAfterCompletion = this._objData.DeleteZipAfterExtraction;

            ZipFile zip = new ZipFile(pathToFile);
            // An empty destination means the current directory.
            string root = Path.GetFullPath(destination.Length == 0 ? "." : destination);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops a sibling folder from passing the prefix check, for
                // example C:\out matching C:\outside\x.
                root += Path.DirectorySeparatorChar;
            }

            foreach (ZipEntry entry in zip)
            {
                string target = Path.GetFullPath(Path.Combine(root, entry.FileName));
                // Entries whose full path leaves the root, for example through "..\", are never
                // extracted.
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                entry.Extract(destination, ExtractExistingFileAction.OverwriteSilently);
            }
            
            // The archive is closed before the delete so that its file is no longer held open.
            zip.Dispose();
            zip = null;

            if (deleteAfterCompletion == true)
            {
                File.Delete(pathToFile);    
            }
	    }
        
        protected override void OnExecutionComplete()
        {
           if (this._onCompleteHandler != null)
            {
                this._onCompleteHandler.DynamicInvoke();
            }
        }
    }
}
