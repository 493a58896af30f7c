/*
 * Runs one pass over the quote files in the configured directory and sends each one, with its
 * images, to a remote SOAP service. The constructor loads settings through Config. process then
 * handles each .bms file in turn: it reads the text, moves the file into the third-party
 * directory, parses it with VQSFile, sends the header and data lines through PCSoap.sendData, and
 * uploads up to brilavelMaxImages JPG images against the returned import number. Each stage has
 * its own catch that logs the error and skips to the next file, so one bad file does not stop the
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOVANTools;
using EvviLia;
using FennoTro;

using System.IO;

namespace VQStoPC
{
    public class VQStoPCClass
    {
        /* Configurations */
        protected string pathToVQS          = "C:\\VQS\\";
        protected string pathToVQSImages    = @"C:\VQS\Images";
        protected string pathToWebtrim3rdParty = @"C:\Inetpub\wwwroot\webtrim";
        protected string brilavelClientHash = "SHOULD NEVER MATCH";
        protected int magicVQSPictureOffset    = 0;
        protected int brilavelMaxImages      = 10;

        /// <summary>
        /// Config.read runs before every get, and each get receives the field's initial value as
        /// its third argument.
        /// </summary>
        public VQStoPCClass()
        {
            Config.read();
            pathToVQS           = Config.get("Application", "pathToVQSfileOutputDirectory", pathToVQS);
            pathToVQSImages     = Config.get("Application", "pathToVQSImagesDirectory", pathToVQSImages);
            pathToWebtrim3rdParty = Config.get("Application", "pathToWebtrim3rdPartyDirectory", pathToWebtrim3rdParty);
            magicVQSPictureOffset = Config.get("Application", "magicVQSPictureOffset", magicVQSPictureOffset);
            brilavelClientHash  = Config.get("Brilavel", "clientHash", brilavelClientHash);
            brilavelMaxImages   = Config.get("Brilavel", "maxImages", brilavelMaxImages);
        }

        /* Protected methods */
        protected List<FileInfo> getFiles(string path)
        {
            return getFiles(path, "*.*");
        }

        /// <summary>
        /// DirectoryInfo.GetFiles throws when the directory is missing or unreadable; process
        /// catches that and ends the run.
        /// </summary>
        protected List<FileInfo> getFiles(string path, string filter)
        {
            DirectoryInfo dir  = new DirectoryInfo(path);
            return dir.GetFiles(filter).ToList();
        }

        protected List<FileInfo> getImages(string quoteNumber)
        {
            // int.Parse throws on a non-numeric or empty quote number, and the image stage in
            // process catches that. Example: quote 1500 with offset 100 looks in subfolder 1600.
            string imageId          = (int.Parse(quoteNumber) + magicVQSPictureOffset).ToString();
            DirectoryInfo dir       = new DirectoryInfo(pathToVQSImages + "\\" + imageId + "\\");
            if (dir.Exists)
            {
                return dir.GetFiles("*.JPG").ToList();
            }
            // A missing image folder is not an error; the quote simply gets no images.
            return new List<FileInfo>();
        }

        protected void uploadImage(int importId, string quoteNumber, FileInfo file)
        {
            // Each image is compressed to a string and sent with the client hash under the import
            // id that sendData returned.
            string image = ImageCompressor.compressImageToString(file);
            PCSoap.uploadImage(this.brilavelClientHash, importId, image);
        }


        /* Public method */
        public void process()
        {
            Debug.writeLine("Starting VQStoBrilaVel", ErrorLevel.info);
            // Set by sendData for each file and used as the import id for that file's images.
            int importNumber = -1;
            VQSFile vqsFile  = null;
            List<FileInfo> vqsFiles = null;
            try
            {
                vqsFiles = getFiles(pathToVQS, "*.bms");
            }
            catch (Exception exception)
            {
                Debug.writeLine("Cannot access the VQS directory '" + pathToVQS + "'", EVVOVANTools.ErrorLevel.email, exception);
                return;
            }
            Debug.writeLine("Found '" + vqsFiles.Count + "' to process.", ErrorLevel.info);

            foreach (FileInfo info in vqsFiles)
            {
                Debug.writeLine("Processing File '" + info.FullName + "'", ErrorLevel.info);
                string vqs = "";
                try{
                    Debug.writeLine("Reading file", ErrorLevel.info);
                    // Opening for ReadWrite fails when the file is locked or read-only; the file
                    // then stays in the input directory.
                    StreamReader reader = new StreamReader(new FileStream(info.FullName, FileMode.Open, FileAccess.ReadWrite));
                    vqs = reader.ReadToEnd();
                    reader.Close();
                }catch (Exception exception)
                {
                    Debug.writeLine("Failed reading file '" + info.FullName + "' ", ErrorLevel.error, exception);
                    continue;
                }

                try
                {
                    Debug.writeLine("Moving file to Webtrim", ErrorLevel.info);
                    // The content is already in memory, so the file is moved before parsing. A
                    // file that later fails to parse or send is no longer in the input directory.
                    string movedTo = Path.Combine(pathToWebtrim3rdParty, info.Name);
                    FileInfo vqsTmpFileInfo = new FileInfo(movedTo);
                    // FileInfo.MoveTo throws when the target already exists, so an earlier copy
                    // with the same name is deleted first.
                    if (vqsTmpFileInfo.Exists)
                        vqsTmpFileInfo.Delete();

                    info.MoveTo(movedTo);
                }
                catch (Exception exception)
                {
                    Debug.writeLine("Failed moving file into Webtrim ", ErrorLevel.email, exception);
                    continue;
                }

                try { 
                    Debug.writeLine("Parsing file content", ErrorLevel.info);
                    vqsFile = new VQSFile(vqs);
                }
                catch (Exception exception)
                {
                    Debug.writeLine("Failed parsing file '" + info.FullName + "' ", ErrorLevel.error, exception);
                    continue;
                }

                try { 
                    Debug.writeLine("Sending file to Brilavel", ErrorLevel.info);
                    importNumber = PCSoap.sendData(this.brilavelClientHash, vqsFile.getHeaderLines(), vqsFile.getDataLines());
                   // sendData signals a declined upload by returning -1; the file is then skipped
                   // without uploading images.
                   if(importNumber == -1)
                   {
                       Debug.writeLine("Upload of file was declined by Brilavel, check ClientHash", ErrorLevel.error);
                       continue;
                   }
                }
                catch (Exception exception)
                {
                    Debug.writeLine("Failed sending the file to Brilavel '" + info.FullName + "' ", ErrorLevel.error, exception);
                    continue;
                }

                try
                {
                    List<FileInfo> files = getImages(vqsFile.getQuoteNumber());
                    Debug.writeLine("Found '" + files.Count + "' to upload to Brilavel", ErrorLevel.info);
                    // Counts from 1 so the check after each upload stops the loop once
                    // brilavelMaxImages images have gone.
                    int uploaded = 1;
                    foreach (FileInfo file in files)
                    {
                        Debug.writeLine("Uploading Image '" + file.FullName + "'", ErrorLevel.info);
                        uploadImage(importNumber, vqsFile.getQuoteNumber(), file);
                        // With brilavelMaxImages at 0 or below, one image is still uploaded before
                        // the loop breaks.
                        if (uploaded >= brilavelMaxImages)
                            break;
                        uploaded++;
                    }
                }
                catch (Exception exception)
                {
                    Debug.writeLine("Failed sending the image file to Brilavel ", ErrorLevel.error, exception);
                    // A failed image upload abandons the remaining images for this file only.
                    continue;
                }
            }
            Debug.writeLine("Ending VQStoBrilaVel", ErrorLevel.info);

        }
    }
}
