/*
 * Anonymizes the DICOM files of one input folder into an output folder. Before that, it can create
 * placeholder RT plans for dose files whose referenced plan is not in the folder. Most actions
 * build their file list the same way: the files of the folder, or of its whole tree, that yield a
 * modality value through DumpSingleDicomTag and whose name lacks "_ignore". Start runs the
 * optional dummy-plan pass, which writes into the input folder, and then Anonymize_Progress. That
 * step passes each file through an EvilDICOM anonymization queue, restores or overwrites chosen
 * fields, writes the result under the output folder and may patch the written file again with
 * fo-dicom. The peak buttons only read files and log counts per group, and paths, templates and
 * counters are kept in the instance fields, the window's controls and Settings.Default, which is
 * saved when the window closes.
 */
using Dicom;
using Dicom.Imaging;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvilDICOM.Anonymization;
using EvilDICOM.Anonymization.Settings;
using EvilDICOM.Core.Element;
using EvilDICOM.Core.Enums;
using EvilDICOM.Core.Helpers;
using EvilDICOM.Core.Interfaces;
using EvilDICOM.Core.IO.Writing;
using LormeTo_RT_Anonymizer_MG.Properties;
using JR.Utils.GUI.Forms;
using DICOMObject = EvilDICOM.Core.DICOMObject;
using Sequence = EvilDICOM.Core.Element.Sequence;
using ShortString = EvilDICOM.Core.Element.ShortString;
using Dicom.IO.Buffer;

namespace LormeTo_RT_Anonymizer_MG
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        private static StringBuilder stdErr = new StringBuilder("");
        public string logtext = null;
        /// <summary>
        /// Root of every scan that starts from the input side. Anonymize_Progress also strips this
        /// prefix from each file path to rebuild the relative path under the output folder, so it
        /// must be the same text the file enumeration returns.
        /// </summary>
        public string inputFolderPath = null;
        /// <summary>
        /// Root under which anonymized files are written; it need not exist yet, because
        /// Anonymize_Progress creates it before writing.
        /// </summary>
        public string outputFolderPath = null;
        public string defaultFolderPath = null;

        /// <summary>
        /// Sets the window title from the assembly's file version and resets the progress display.
        /// It then picks the input and output folders: a saved path is used only while that folder
        /// still exists, otherwise a Desktop-based default.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();


            // The version comes from the file version resource of the running assembly, read
            // through its location on disk.
            Assembly asmCurrent = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(asmCurrent.Location);
            string version = fileVersionInfo.FileVersion;
            this.Title = "Seldetra - DICOM-RT-Anonymizer by FENTEDOR (v." + version + ")";
            ProgressTextBlock.Text = "Press Start to begin Anonymization";
            progressBar.Value = 0;

            // A saved input folder that has been deleted or renamed since the last session falls
            // back to the Desktop instead of breaking the first scan.
            if (System.IO.Directory.Exists(Settings.Default.Input))
            {
                inputFolderPath = Settings.Default.Input;
            }
            else
            {
                inputFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            if (System.IO.Directory.Exists(Settings.Default.Output))
            {
                outputFolderPath = Settings.Default.Output;
            }
            else
            {
                // The default output folder is only named here, not created; Anonymize_Progress
                // creates it when the first run starts.
                outputFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\anon";
            }

            pathInputTextBlock.Text = inputFolderPath;
            // The resolved paths are written back to the settings so that the save in OnClosing
            // stores folders that existed at start-up, even if the user never opens a folder
            // dialog.
            Settings.Default.Input = inputFolderPath;
            pathOutputTextBlock.Text = outputFolderPath;
            Settings.Default.Output = outputFolderPath;

            ShowLogMsg("Input path: " + inputFolderPath);
            ShowLogMsg("Output path: " + outputFolderPath);
        }


        /// <summary>
        /// Handles Start. When dummy plans are enabled, it first walks every dose file: CyberKnife
        /// doses are converted in place, and any dose whose referenced plan is missing from the
        /// folder gets a plan built from the template. Anonymize_Progress then runs over the
        /// folder, which by then includes the new dummy files. Without that option it goes straight
        /// to Anonymize_Progress.
        /// </summary>
        private async void runButton_Click(object sender, RoutedEventArgs e)
        {

            progressBar.Value = 0;
            // The button stays disabled through the whole run; Anonymize_Progress re-enables it
            // when it finishes.
            runButton.IsEnabled = false;

            int count = 0;
            var dir = inputFolderPath;
            var toAnonymize = Enumerable.Empty<string>();
            // IsChecked is a nullable bool, so only an explicit false limits the scan to the top
            // folder; an indeterminate (null) box takes the recursive branch.
            if (subDirCheckBox.IsChecked == false)
            {
                // Each file is opened once just to test for a readable modality value, so
                // non-DICOM files and files without that value are dropped. Names containing
                // "_ignore" are skipped, which keeps the CyberKnife backups out of every scan.
                toAnonymize = Directory.GetFiles(dir).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
            }
            else
            {
                toAnonymize = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
            }
            // Number of dose files, used only as the divisor of the dummy-pass progress bar.
            var npDose = toAnonymize.Where(x => DumpSingleDicomTag(x, "0008,0060") == "RTDOSE").Count();
            if (TryDummyCheckBox.IsChecked == true)
            {
                // convert CK-Doses
                ShowLogMsg("New Dummy-Plan creation progress has started\n");

                ProgressTextBlock.Text = "Processing Dose-Files for Dummy-Plan creation ....";
                // toAnonymize is enumerated again here, so every file in the folder is reopened
                // for each pass. Later passes see files created by earlier ones.
                foreach (var dose in toAnonymize.Where(x => DumpSingleDicomTag(x, "0008,0060") == "RTDOSE"))
                {
                    // The tag value is lower-cased and its spaces are removed before the test, so
                    // "Cyber Knife" and "CYBERKNIFE" both match. A file without the tag yields
                    // "fail" and is not converted.
                    if (DumpSingleDicomTag(dose, "0008,1090").ToLower().Replace(" ", "").Contains("cyberknife") && CK_CheckBox.IsChecked == true)
                    {
                        // backup copy of D-File before convert
                        string ignoreCopyPath = Path.Combine(Path.GetDirectoryName(dose), "_ignore_original_" + Path.GetFileName(dose));
                        // The backup is made only on the first conversion and is never
                        // overwritten, so later runs keep the very first original. Its "_ignore"
                        // prefix keeps it out of the dose list and out of the anonymization.
                        if (File.Exists(ignoreCopyPath))
                        {
                            // nothing
                        }
                        else
                        {
                            File.Copy(dose, ignoreCopyPath);
                        }

                        // The dose is read fully into memory, edited, and written back over the
                        // input file itself; the backup above is the only copy of the unconverted
                        // file.
                        var dcm = DICOMObject.Read(dose);

                        dcm.Remove("300C0060");
                        dcm.Remove("300C0002");
                        dcm.Remove("30040050");
                        dcm.Remove("30040008");
                        dcm.Remove("30040040");
                        dcm.Remove("30040042");

                        // The dose summation type is forced to "PLAN" so the converted dose reads
                        // as a plan dose, which the referenced plan sequence added next then
                        // points to.
                        dcm.FindFirst(TagHelper.DoseSummationType).DData = "PLAN";

                        string orgroot = "1.2.666.11111";
                        var sequence = new Sequence() { Tag = TagHelper.ReferencedRTPlanSequence };
                        List<DICOMObject> items = new List<DICOMObject>();

                        var item = new DICOMObject();

                        item.Add(new UniqueIdentifier() { Tag = TagHelper.ReferencedSOPClassUID, DData = "1.2.840.10008.5.1.4.1.1.481.5" });
                        // The referenced plan UID is freshly generated, so no plan already in the
                        // folder is expected to carry it. The plan search below then falls through
                        // to dummy creation, and the dummy plan is given this very UID.
                        item.Add(new UniqueIdentifier() { Tag = TagHelper.ReferencedSOPInstanceUID, DData = GenerateInstanceUID(orgroot) });
                        items.Add(item);
                        // The sequence holds exactly one item. ReplaceOrAdd swaps out any
                        // referenced plan sequence the dose already had instead of adding a second
                        // one.
                        sequence.SetData(items.ToArray());
                        dcm.ReplaceOrAdd(sequence);
                        dcm.Write(dose);
                        ShowLogMsg(" CyberKnife-Dose " + Path.GetFileName(dose) + " was successfully converted.");

                    }

                    // The counter is raised before the try, so a dose that fails below still
                    // advances the progress bar.
                    count++;
                    try
                    {
                        // The dose is reopened from disk with fo-dicom, so a CyberKnife conversion
                        // written a moment ago is what gets read here.
                        Dicom.DicomFile dosedcm = Dicom.DicomFile.Open(dose);
                        // Only the first item of the referenced plan sequence is used. A dose
                        // with no referenced plan item is reported by the catch below and skipped.
                        string refplanSOP = dosedcm.Dataset.GetSequence(Dicom.DicomTag.ReferencedRTPlanSequence).First().GetString(Dicom.DicomTag.ReferencedSOPInstanceUID);
                        //progress              
                        await Task.Delay(1);
                        // Integer percentage of doses handled so far: with 3 doses, the second one
                        // sets the bar to 2 * 100 / 3 = 66.
                        progressBar.Value = count * 100 / npDose;

                        bool foundplan = false;
                        // Every plan file is read in full and its SOPInstanceUID is compared with
                        // the dose's reference; the search stops at the first match.
                        foreach (var plan in toAnonymize.Where(x => DumpSingleDicomTag(x, "0008,0060") == "RTPLAN"))
                        {
                            var plandcm = DICOMObject.Read(plan);
                            string planSOP = plandcm.FindFirst(TagHelper.SOPInstanceUID).DData.ToString();

                            if (refplanSOP == planSOP)
                            {
                                foundplan = true;
                                break;
                            }
                        }

                        if (foundplan == false)
                        {
                            //dose has no plan - try to create a dummy-plan based on the RP-template 
                            string ssSOP = "";
                            // These three values are read as text from the dose; any one the dose
                            // lacks comes back as "fail" and is copied into the dummy plan as that
                            // text.
                            string doseSOP = DumpSingleDicomTag(dose, "0008,0018");
                            string doseStudyUID = DumpSingleDicomTag(dose, "0020,000D");
                            string frameUID = DumpSingleDicomTag(dose, "0020,0052");
                            bool foundss = false;
                            // The structure set chosen is the first one found whose
                            // FrameOfReferenceUID equals the dose's, so doses and structure sets
                            // are paired through their shared frame of reference.
                            foreach (var ss in toAnonymize.Where(x => DumpSingleDicomTag(x, "0008,0060") == "RTSTRUCT"))
                            {

                                var ssdcm = DICOMObject.Read(ss);
                                string refFrameUID = ssdcm.FindFirst(TagHelper.FrameOfReferenceUID).DData.ToString();

                                if (refFrameUID == frameUID)
                                {
                                    ssSOP = ssdcm.FindFirst(TagHelper.SOPInstanceUID).DData.ToString();
                                    foundss = true;
                                    break;

                                }
                            }
                            // Without a matching structure set the dose gets no dummy plan. The
                            // loop moves on to the next dose after the message box is closed.
                            if (foundss == false)
                            {
                                MessageBox.Show("No dummy-Plan for " + Path.GetFileName(dose) + " could be created because no suitable StructureSet was found.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            else
                            {
                                // The dummy is placed next to its dose under a name that lacks
                                // "_ignore", so Anonymize_Progress picks it up and anonymizes it
                                // together with the dose.
                                string dummyFName = "RP_Dummy_" + Path.GetFileName(dose);
                                string dummyFullpath = Path.Combine(Path.GetDirectoryName(dose), dummyFName);
                                // Any earlier dummy for this dose is deleted first, because
                                // File.Copy without overwrite throws when the target exists.
                                // Repeated runs therefore replace the dummy instead of failing.
                                if (System.IO.File.Exists(dummyFullpath)) System.IO.File.Delete(dummyFullpath);
                                // The template path is taken from the text box as it stands. A
                                // missing or unreadable template throws, and the catch below
                                // reports the dose.
                                System.IO.File.Copy(TemplateLocationTextBox.Text, dummyFullpath);
                                var dummydcm = DICOMObject.Read(dummyFullpath);
                                // Giving the dummy the SOPInstanceUID that the dose already
                                // references is what links the dose to this plan.
                                dummydcm.FindFirst(TagHelper.SOPInstanceUID).DData = refplanSOP;
                                // The label uses the current counter and the counter is raised
                                // afterwards: with "4" in the box, this plan is labelled "Dummy_4"
                                // and the box then shows "5". The text must parse as an integer,
                                // otherwise the catch below reports the dose.
                                dummydcm.FindFirst(TagHelper.RTPlanLabel).DData = "Dummy_" + DummyCount.Text;
                                DummyCount.Text = (int.Parse(DummyCount.Text) + 1).ToString();
                                dummydcm.FindFirst(TagHelper.FrameOfReferenceUID).DData = frameUID;
                                // The pattern test is false for a null result, so these two values
                                // are set only when the template already contains the elements.
                                if (dummydcm.FindFirst("300A0013") is AbstractElement<string>)
                                {
                                    dummydcm.FindFirst("300A0013").DData = doseSOP;
                                }
                                if (dummydcm.FindFirst("300A0016") is AbstractElement<string>)
                                {
                                    dummydcm.FindFirst("300A0016").DData = "PTV";
                                }
                                // The patient ID and name are copied from the dose so that the
                                // dummy counts as the same patient in the patient list of
                                // Anonymize_Progress and receives the same new ID.
                                dummydcm.FindFirst(TagHelper.PatientID).DData = DumpSingleDicomTag(dose, "0010,0020");
                                dummydcm.FindFirst(TagHelper.PatientName).DData = DumpSingleDicomTag(dose, "0010,0010");

                                // The description is added only when file names are kept, because
                                // it contains the dose's file name.
                                if (anonymizeFileNamesCheckBox.IsChecked == false)
                                {
                                    var planDescr = new ShortText
                                    {
                                        DData = "Dummy-Plan for RD-File: " + Path.GetFileNameWithoutExtension(dose),
                                        Tag = TagHelper.RTPlanDescription,
                                    };
                                    dummydcm.ReplaceOrAdd(planDescr);
                                }

                                // The new referenced structure set sequence has one item pointing
                                // at the matched structure set. ReplaceOrAdd removes whatever
                                // reference the template carried.
                                var sequence = new Sequence() { Tag = TagHelper.ReferencedStructureSetSequence };
                                List<DICOMObject> items = new List<DICOMObject>();

                                var item = new DICOMObject();

                                item.Add(new UniqueIdentifier() { Tag = TagHelper.ReferencedSOPClassUID, DData = "1.2.840.10008.5.1.4.1.1.481.3" });
                                item.Add(new UniqueIdentifier() { Tag = TagHelper.ReferencedSOPInstanceUID, DData = ssSOP });
                                items.Add(item);
                                sequence.SetData(items.ToArray());
                                dummydcm.ReplaceOrAdd(sequence);
                                // The dose's study UID is copied in so that the dummy plan belongs
                                // to the same study as the dose.
                                dummydcm.FindFirst(TagHelper.StudyInstanceUID).DData = doseStudyUID;
                                dummydcm.Write(dummyFullpath);

                                ShowLogMsg(" Dummy-Plan for " + Path.GetFileName(dose) + " was successfully created.");
                            }
                        }

                    }
                    catch
                    {
                        // Any failure from reopening the dose onward ends up here, so only this
                        // dose is skipped and the loop goes on with the next.
                        MessageBox.Show("No Dummy-Plan for " + Path.GetFileName(dose) + " could be created because of an unknown error.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                ShowLogMsg("\nDummy-Plan creation progress completed");

                ShowLogMsg("\nNew Anonymization has started.");
                // Anonymize_Progress gives control back at its first await, so this handler ends
                // while the anonymization carries on and later re-enables the run button.
                Anonymize_Progress(null, null);
            }
            else
            {
                ShowLogMsg("\nNew Anonymization has started.");
                Anonymize_Progress(null, null);
            }
        }


        /// <summary>
        /// Anonymizes every listed file into the output folder. For each file it reads the data,
        /// saves the dates and UIDs that may have to be restored, and lets the EvilDICOM queue
        /// anonymize it. It then applies the window's overwrite options, restores saved values,
        /// sets the patient ID and name, and writes the result. Structure sets may get their frame
        /// references patched in a second pass, and CT and MR images may get their pixel data
        /// zeroed. At the end it raises the run counter and re-enables Start.
        /// </summary>
        private async void Anonymize_Progress(object sender, RoutedEventArgs e)
        {
            // The output root is created up front; subfolders are created per file further down.
            if (!Directory.Exists(outputFolderPath)) Directory.CreateDirectory(outputFolderPath);

            runButton.IsEnabled = false;
            var dir = inputFolderPath;
            var toAnonymize = Enumerable.Empty<string>();
            if (subDirCheckBox.IsChecked == false)
            {
                toAnonymize = Directory.GetFiles(dir).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
            }
            else
            {
                toAnonymize = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
            }

            // Also the divisor of the progress bar. When no file is found the loop body never
            // runs, so the division is never reached.
            int np = toAnonymize.Count();

            // Each file's original patient ID is collected. Distinct keeps the order in which the
            // IDs were first seen, so a patient's index in this list stays the same for the whole
            // run and becomes part of the generated IDs.
            List<string> patList = new List<string>();
            foreach (var file in toAnonymize)
            {
                patList.Add(DumpSingleDicomTag(file, "0010,0020"));
            }
            patList = patList.Distinct().ToList();

            ShowLogMsg("Number of DICOM files for anonymization: " + np + " (Patients: " + patList.Count() + ")\n");

            // The check boxes map straight onto the library's switches.
            AnonymizationSettings settings = AnonymizationSettings.Default;
            if (removePrivateTagsCheckBox.IsChecked == true) settings.DoRemovePrivateTags = true; else settings.DoRemovePrivateTags = false;
            if (anonymizeUIDsCheckBox.IsChecked == true) settings.DoAnonymizeUIDs = true; else settings.DoAnonymizeUIDs = false;
            if (anonymizeStudyIDsCheckBox.IsChecked == true) settings.DoAnonymizeStudyIDs = true; else settings.DoAnonymizeStudyIDs = false;
            if (anonymizeNamesCheckBox.IsChecked == true) settings.DoAnonymizeNames = true; else settings.DoAnonymizeNames = false;
            // A replacement last name is passed on only when both the patient ID box and the last
            // name box are filled.
            if (patientIdTextBox.Text != "") if (LastNameTextBox.Text != "") settings.LastName = LastNameTextBox.Text;


            // The queue is built once from the whole file list before any file is handled, and
            // each file is then passed through that same queue.
            AnonymizationQueue queue = AnonymizationQueue.BuildQueue(settings, toAnonymize);
            int count = 1;
            var anonymizeSuccess = true;

            foreach (var file in toAnonymize)
            {
                // The file is edited in memory only; the input file on disk is not changed by this
                // loop.
                var dcm = DICOMObject.Read(file);

                // The original ID is kept for the "keep patient" option and for looking up the
                // patient's index in the patient list.
                string originalPatID = dcm.FindFirst(TagHelper.PatientID).DData.ToString();
                string originalPatName = DumpSingleDicomTag(file, "0010,0010");

                string originalStudyInstance = "";
                string originalFrame = "";
                string originalFrameStruct = "";

                string originalInstanceDate = "";
                string originalStudyDate = "";
                string originalSeriesDate = "";
                string originalAcquisitionDate = "";
                string originalContentDate = "";
                string originalCreationDate = "";
                string originalBirthDate = "";

                // Each date is read in its own try: if an element is missing, its string stays
                // empty and that date is not written back after anonymization.
                try
                {
                    originalInstanceDate = (keepTimeStampsCheckBox.IsChecked == true) ? dcm.FindFirst(TagHelper.InstanceCreationDate).DData.ToString() : dcm.FindFirst(TagHelper.InstanceCreationDate).DData.ToString();
                }
                catch { }
                try
                {
                    originalStudyDate = (keepTimeStampsCheckBox.IsChecked == true) ? dcm.FindFirst(TagHelper.StudyDate).DData.ToString() : dcm.FindFirst(TagHelper.InstanceCreationDate).DData.ToString();
                }
                catch { }
                try
                {
                    originalSeriesDate = (keepTimeStampsCheckBox.IsChecked == true) ? dcm.FindFirst(TagHelper.SeriesDate).DData.ToString() : dcm.FindFirst(TagHelper.InstanceCreationDate).DData.ToString();
                }
                catch { }
                try
                {
                    originalAcquisitionDate = (keepTimeStampsCheckBox.IsChecked == true) ? dcm.FindFirst(TagHelper.AcquisitionDate).DData.ToString() : dcm.FindFirst(TagHelper.InstanceCreationDate).DData.ToString();
                }
                catch { }
                try
                {
                    originalContentDate = (keepTimeStampsCheckBox.IsChecked == true) ? dcm.FindFirst(TagHelper.ContentDate).DData.ToString() : dcm.FindFirst(TagHelper.InstanceCreationDate).DData.ToString();
                }
                catch { }
                try
                {
                    originalCreationDate = (keepTimeStampsCheckBox.IsChecked == true) ? dcm.FindFirst(TagHelper.CreationDate).DData.ToString() : dcm.FindFirst(TagHelper.InstanceCreationDate).DData.ToString();
                }
                catch { }
                try
                {
                    originalBirthDate = (keepBirthCheckBox.IsChecked == true) ? dcm.FindFirst(TagHelper.PatientBirthDate).DData.ToString() : dcm.FindFirst(TagHelper.InstanceCreationDate).DData.ToString();
                }
                catch { }

                // The study UID and frame of reference UID are read as text before the queue can
                // replace them. A value that cannot be read comes back as "fail" and is not
                // restored.
                if (keepsUIDsCheckBox.IsChecked == true)
                {
                    originalStudyInstance = DumpSingleDicomTag(file, "0020,000D");
                    originalFrame = DumpSingleDicomTag(file, "0020,0052");

                    // For a structure set, only the first item of its referenced frame sequence is
                    // used; that value is written back into the saved file further down.
                    if (DumpSingleDicomTag(file, "0008,0060") == "RTSTRUCT")
                    {
                        Dicom.DicomFile dcmRefFrame = Dicom.DicomFile.Open(file);
                        foreach (var s in dcmRefFrame.Dataset.GetSequence(Dicom.DicomTag.ReferencedFrameOfReferenceSequence))
                        {
                            originalFrameStruct = s.GetString(Dicom.DicomTag.FrameOfReferenceUID);
                            break;
                        }
                    }
                }

                // The anonymization runs on a worker thread so the window stays responsive. The
                // check boxes and text boxes are read only before and after it, back on the UI
                // thread.
                await Task.Run(() => queue.Anonymize(dcm));

                if (keepsUIDsCheckBox.IsChecked == true)
                {
                    // The "fail" text marks a UID that could not be read; such a UID keeps
                    // whatever the queue set.
                    if (originalStudyInstance != "fail")
                    {
                        dcm.FindFirst(TagHelper.StudyInstanceUID).DData = originalStudyInstance;
                    }
                    if (originalFrame != "fail")
                    {
                        dcm.FindFirst(TagHelper.FrameOfReferenceUID).DData = originalFrame;
                    }
                    if (DumpSingleDicomTag(file, "0008,0060") == "RTSTRUCT")
                    {
                        // In a structure set, every referenced frame of reference UID is pointed
                        // at the restored frame of reference, so the ROIs stay tied to the same
                        // frame as the images.
                        if (dcm.FindFirst(TagHelper.ReferencedFrameOfReferenceUID) is AbstractElement<string>)
                        {
                            foreach (UniqueIdentifier ssROI in dcm.FindAll(TagHelper.ReferencedFrameOfReferenceUID).ToArray())
                            {
                                ssROI.DData = originalFrame;
                            }
                        }
                    }
                }

                // Institution, department and station names are replaced with fixed text; the
                // first two are changed wherever they occur in the dataset.
                if (anonymizeNamesCheckBox.IsChecked == true)
                {
                    if (dcm.FindFirst(TagHelper.InstitutionName) is AbstractElement<string>)
                    {
                        // FindAll is copied into an array before the loop so that changing the
                        // elements does not affect the enumeration. Each element found must be a
                        // LongString, or the cast throws.
                        foreach (IDICOMElement item in dcm.FindAll(TagHelper.InstitutionName).ToArray())
                        {
                            var institutionName = (LongString)item;
                            institutionName.DData = "Anonymized";
                        }
                    }
                    if (dcm.FindFirst(TagHelper.InstitutionalDepartmentName) is AbstractElement<string>)
                    {
                        foreach (IDICOMElement item in dcm.FindAll(TagHelper.InstitutionalDepartmentName).ToArray())
                        {
                            var institutionalDepartmentName = (LongString)item;
                            institutionalDepartmentName.DData = "Anonymized";
                        }
                    }
                    if (dcm.FindFirst(TagHelper.StationName) is AbstractElement<string>)
                    {
                        dcm.FindFirst(TagHelper.StationName).DData = "Anonymized";
                    }
                }

                // Every patient address is replaced with fixed text, and the two elements below
                // are removed.
                if (DeleteAddressPhone.IsChecked == true)
                {
                    if (dcm.FindFirst(TagHelper.PatientAddress) is AbstractElement<string>)
                    {
                        foreach (IDICOMElement item in dcm.FindAll(TagHelper.PatientAddress).ToArray())
                        {
                            var adress = (LongString)item;
                            adress.DData = "Anonymized";
                        }
                    }
                    try
                    {
                        // Each removal has its own try, so a failure on the first one does not
                        // skip the second.
                        dcm.Remove("00102154");
                    }
                    catch { }
                    try
                    {
                        dcm.Remove("00102155");
                    }
                    catch { }
                }

                // The treatment machine overwrite, and the model and serial number overwrites
                // nested in it, apply only to plans and only while the machine option is on.
                if (linacOverwriteEasyCheckBox.IsChecked == true)
                {
                    if (dcm.FindFirst(TagHelper.Modality).DData.ToString() == "RTPLAN")
                    {
                        if (dcm.FindFirst(TagHelper.TreatmentMachineName) is AbstractElement<string>)
                        {
                            foreach (IDICOMElement item in dcm.FindAll(TagHelper.TreatmentMachineName).ToArray())
                            {
                                var treatmentMachineName = (ShortString)item;
                                treatmentMachineName.DData = newLinacTextBox.Text;
                            }
                        }

                        if (ManufacturerModelCheckBox.IsChecked == true)
                        {
                            if (dcm.FindFirst(TagHelper.ManufacturerModelName) is AbstractElement<string>)
                            {
                                foreach (IDICOMElement item in dcm.FindAll(TagHelper.ManufacturerModelName).ToArray())
                                {
                                    var manufacturerModelName = (LongString)item;
                                    manufacturerModelName.DData = newManuModelTextBox.Text;
                                }
                            }
                        }

                        if (DeviceIDOverwriteCheckBox.IsChecked == true)
                        {
                            if (dcm.FindFirst(TagHelper.DeviceSerialNumber) is AbstractElement<string>)
                            {
                                foreach (IDICOMElement item in dcm.FindAll(TagHelper.DeviceSerialNumber).ToArray())
                                {
                                    var deviceSerialNumber = (LongString)item;
                                    deviceSerialNumber.DData = newDeviceIDTextBox.Text;
                                }
                            }
                        }
                    }

                }

                // The comment text is appended to an existing plan description, or becomes a new
                // description when there is none.
                if (planDescriptionOverwriteCheckBox.IsChecked == true)
                {
                    if (dcm.FindFirst(TagHelper.Modality).DData.ToString() == "RTPLAN")
                    {
                        if (dcm.FindFirst(TagHelper.RTPlanDescription) is AbstractElement<string>)
                        {
                            string existingdescription = dcm.FindFirst(TagHelper.RTPlanDescription).DData.ToString();
                            string finaldescription = existingdescription + " _Anonymization-Comment: " + newPlanCommentTextBox.Text;
                            // The result is cut to 1000 characters. For example, a 980-character
                            // description plus the 25-character separator plus a 10-character
                            // comment gives 1015 characters, which is cut to 1000.
                            if (finaldescription.Length > 1000) dcm.FindFirst(TagHelper.RTPlanDescription).DData = finaldescription.Substring(0, 1000);
                            else dcm.FindFirst(TagHelper.RTPlanDescription).DData = finaldescription;
                        }
                        else
                        {
                            // The new element is a ShortText with the plan description tag;
                            // ReplaceOrAdd inserts it.
                            string finaldescription = "Anonymization-Comment: " + newPlanCommentTextBox.Text;
                            if (finaldescription.Length > 1000)
                            {
                                var planDescr = new ShortText
                                {
                                    DData = finaldescription.Substring(0, 1000),
                                    Tag = TagHelper.RTPlanDescription,
                                };
                                dcm.ReplaceOrAdd(planDescr);
                            }
                            else
                            {
                                var planDescr = new ShortText
                                {
                                    DData = finaldescription,
                                    Tag = TagHelper.RTPlanDescription,
                                };
                                dcm.ReplaceOrAdd(planDescr);

                            }
                        }
                    }
                }


                // Any "Anonymized" text in the patient name is replaced with the first-name text
                // made valid for a file name, or simply removed when that box is empty.
                if (FirstNameTextBox.Text != "" && PatStay_CheckBox.IsChecked == false)
                {
                    dcm.FindFirst(TagHelper.PatientName).DData = dcm.FindFirst(TagHelper.PatientName).DData.ToString().Replace("Anonymized", MakeFilenameValid(FirstNameTextBox.Text));
                }
                if (FirstNameTextBox.Text == "" && PatStay_CheckBox.IsChecked == false)
                {
                    dcm.FindFirst(TagHelper.PatientName).DData = dcm.FindFirst(TagHelper.PatientName).DData.ToString().Replace("Anonymized", "");
                }

                // The new patient ID depends on the ID box, the merge option and the number of
                // patients. With an empty box it is "zzMG_" plus today's date as yyMMdd plus
                // "_run" plus the run counter; with several patients and no merge the patient's
                // index is appended. For example, run counter 3 and the second patient give
                // "zzMG_<yyMMdd>_run3_1". A filled box is used as it is for a single patient or
                // for merging; otherwise it gets the same "_run" and index suffix.
                if (patientIdTextBox.Text == "" && PatStay_CheckBox.IsChecked == false && anonymizeMergePatCheckBox.IsChecked == false && patList.Count > 1)
                {
                    dcm.FindFirst(TagHelper.PatientID).DData = "zzMG_" + DateTime.Today.ToString("yyMMdd") + "_run" + int.Parse(IDchangeCount.Text) + "_" + patList.IndexOf(originalPatID);
                }
                if (patientIdTextBox.Text == "" && PatStay_CheckBox.IsChecked == false && anonymizeMergePatCheckBox.IsChecked == false && patList.Count == 1)
                {
                    dcm.FindFirst(TagHelper.PatientID).DData = "zzMG_" + DateTime.Today.ToString("yyMMdd") + "_run" + int.Parse(IDchangeCount.Text);
                }
                if (patientIdTextBox.Text == "" && PatStay_CheckBox.IsChecked == false && (anonymizeMergePatCheckBox.IsChecked == true || patList.Count == 1))
                {
                    dcm.FindFirst(TagHelper.PatientID).DData = "zzMG_" + DateTime.Today.ToString("yyMMdd") + "_run" + int.Parse(IDchangeCount.Text);
                }
                if (patientIdTextBox.Text != "" && PatStay_CheckBox.IsChecked == false && anonymizeMergePatCheckBox.IsChecked == false && patList.Count > 1)
                {
                    dcm.FindFirst(TagHelper.PatientID).DData = patientIdTextBox.Text + "_run" + int.Parse(IDchangeCount.Text) + "_" + patList.IndexOf(originalPatID);
                }
                if (patientIdTextBox.Text != "" && PatStay_CheckBox.IsChecked == false && anonymizeMergePatCheckBox.IsChecked == false && patList.Count == 1)
                {
                    dcm.FindFirst(TagHelper.PatientID).DData = patientIdTextBox.Text;
                }
                if (patientIdTextBox.Text != "" && PatStay_CheckBox.IsChecked == false && anonymizeMergePatCheckBox.IsChecked == true)
                {
                    dcm.FindFirst(TagHelper.PatientID).DData = patientIdTextBox.Text;
                }
                // This check comes last, so keeping the patient overrides every ID and name set
                // above.
                if (PatStay_CheckBox.IsChecked == true)
                {
                    dcm.FindFirst(TagHelper.PatientID).DData = originalPatID;
                    // Umlauts and ß are spelled out in ASCII; for example "Grüße" becomes
                    // "Gruesze".
                    dcm.FindFirst(TagHelper.PatientName).DData = originalPatName.Replace("ö", "oe").Replace("ä", "ae").Replace("ü", "ue").Replace("ß", "sz");
                }

                // Convert.ToDateTime parses with the current culture, so a stored text that it
                // cannot read throws here. Without kept time stamps the other dates take the
                // instance creation date, so a date element that the file lacks is not restored.
                if (originalInstanceDate != "") dcm.FindFirst(TagHelper.InstanceCreationDate).DData = Convert.ToDateTime(originalInstanceDate);
                if (originalStudyDate != "" && dcm.FindFirst(TagHelper.StudyDate) != null) dcm.FindFirst(TagHelper.StudyDate).DData = Convert.ToDateTime(originalStudyDate);
                if (originalSeriesDate != "" && dcm.FindFirst(TagHelper.SeriesDate) != null) dcm.FindFirst(TagHelper.SeriesDate).DData = Convert.ToDateTime(originalSeriesDate);
                if (originalAcquisitionDate != "" && dcm.FindFirst(TagHelper.AcquisitionDate) != null) dcm.FindFirst(TagHelper.AcquisitionDate).DData = Convert.ToDateTime(originalAcquisitionDate);
                if (originalContentDate != "" && dcm.FindFirst(TagHelper.ContentDate) != null) dcm.FindFirst(TagHelper.ContentDate).DData = Convert.ToDateTime(originalContentDate);
                if (originalCreationDate != "" && dcm.FindFirst(TagHelper.CreationDate) != null) dcm.FindFirst(TagHelper.CreationDate).DData = Convert.ToDateTime(originalCreationDate);
                if (originalBirthDate != "" && dcm.FindFirst(TagHelper.PatientBirthDate) != null) dcm.FindFirst(TagHelper.PatientBirthDate).DData = Convert.ToDateTime(originalBirthDate);



                // ".dcm" is added only when the file name does not already contain it in any case.
                // For example, "IMG001" becomes "IMG001.dcm", while "scan.DCM" is left alone.
                var dcmSuffix = Path.GetFileName(file).ToLower().Contains(".dcm") ? "" : ".dcm";

                //update progress bar value
                progressBar.Value = count * 100 / np;
                // The progress bar above shows count * 100 / np with integer division; count
                // starts at 1, so the third of four files shows 75.
                ProgressTextBlock.Text = "Processing....";

                var outputfilePath = "";
                // There are four naming schemes: original or generated file names, each placed
                // either in the mirrored input tree or under per-patient folders.
                if (anonymizeFileNamesCheckBox.IsChecked == false)
                {
                    // With original names, either the file's path relative to the input folder is
                    // kept, or the file goes into PatientID\Modality folders made valid as path
                    // parts. A custom suffix is joined with "_"; for example, "IMG001" with suffix
                    // "test" becomes "IMG001_test.dcm".
                    if (anonymizeSubDirCheckBox.IsChecked == false) outputfilePath = outputFolderPath + "\\" + file.Replace(inputFolderPath, "") + (MakeFilenameValid(CustomSuffixTextBox.Text) != "" ? "_" + MakeFilenameValid(CustomSuffixTextBox.Text) : "") + dcmSuffix;
                    else outputfilePath = outputFolderPath + "\\" + MakePathSegmentValid(dcm.FindFirst(TagHelper.PatientID).DData.ToString()) + "\\" + MakePathSegmentValid(dcm.FindFirst(TagHelper.Modality).DData.ToString()) + "\\" + Path.GetFileNameWithoutExtension(file) + (MakeFilenameValid(CustomSuffixTextBox.Text) != "" ? "_" + MakeFilenameValid(CustomSuffixTextBox.Text) : "") + dcmSuffix;
                    if (!outputfilePath.ToLower().Contains(".dcm")) outputfilePath += ".dcm";
                    // Subfolders of the output tree are created on demand before the first file is
                    // written into them.
                    if (Directory.Exists(Path.GetDirectoryName(outputfilePath)))
                    {
                        dcm.Write(outputfilePath);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(outputfilePath));
                        dcm.Write(outputfilePath);
                    }
                }
                else
                {
                    // With generated names, the file's base name is replaced by modality, SOP
                    // instance UID and the running count. For example, "sub\RD1.dcm" with modality
                    // RTDOSE, UID 1.2.3 and count 5 becomes "sub\RTDOSE_1.2.3_5.dcm". The count
                    // keeps names apart within one run.
                    if (anonymizeSubDirCheckBox.IsChecked == false) outputfilePath = outputFolderPath + "\\" + file.Replace(inputFolderPath + "\\", "").Replace(Path.GetFileNameWithoutExtension(file), MakeFilenameValid(dcm.FindFirst(TagHelper.Modality).DData.ToString()) + "_" + MakeFilenameValid(dcm.FindFirst(TagHelper.SOPInstanceUID).DData.ToString()) + "_" + count + (MakeFilenameValid(CustomSuffixTextBox.Text) != "" ? "_" + MakeFilenameValid(CustomSuffixTextBox.Text) : "")) + dcmSuffix;
                    else outputfilePath = outputFolderPath + "\\" + MakePathSegmentValid(dcm.FindFirst(TagHelper.PatientID).DData.ToString()) + "\\" + MakeFilenameValid(dcm.FindFirst(TagHelper.Modality).DData.ToString()) + "_" + MakeFilenameValid(dcm.FindFirst(TagHelper.SOPInstanceUID).DData.ToString()) + "_" + count + (MakeFilenameValid(CustomSuffixTextBox.Text) != "" ? "_" + MakeFilenameValid(CustomSuffixTextBox.Text) : "") + dcmSuffix;
                    if (!outputfilePath.ToLower().Contains(".dcm")) outputfilePath += ".dcm";
                    if (Directory.Exists(Path.GetDirectoryName(outputfilePath)))
                    {
                        dcm.Write(outputfilePath);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(outputfilePath));
                        dcm.Write(outputfilePath);
                    }
                }
                // The count is raised only after the name is built, so the first file carries
                // "_1".
                count++;

                // For structure sets with kept UIDs, the written file is reopened with fo-dicom.
                // Every ROI item and every referenced frame item then gets the frame UID saved
                // before anonymization.
                if (keepsUIDsCheckBox.IsChecked == true && DumpSingleDicomTag(outputfilePath, "0008,0060") == "RTSTRUCT")
                {
                    Dicom.DicomFile dcmRefFrame = Dicom.DicomFile.Open(outputfilePath);
                    foreach (var s in dcmRefFrame.Dataset.GetSequence(Dicom.DicomTag.StructureSetROISequence))
                    {
                        s.AddOrUpdate(Dicom.DicomTag.ReferencedFrameOfReferenceUID, originalFrameStruct);
                    }
                    foreach (var s in dcmRefFrame.Dataset.GetSequence(Dicom.DicomTag.ReferencedFrameOfReferenceSequence))
                    {
                        s.AddOrUpdate(Dicom.DicomTag.FrameOfReferenceUID, originalFrameStruct);
                    }
                    // The file is saved under a temporary name first because the dataset was
                    // opened from the target path. The target is then deleted and the temporary
                    // file renamed in its place.
                    dcmRefFrame.Save(outputfilePath + "deleteMGdelete");
                    File.Delete(outputfilePath);
                    File.Move(outputfilePath + "deleteMGdelete", outputfilePath);
                }

                // The modality is read back from the written file. Only CT and MR images have
                // their pixel data replaced, and only when the clear-pixels option is on.
                if (clearImagePixels.IsChecked == true && (DumpSingleDicomTag(outputfilePath, "0008,0060") == "CT" || DumpSingleDicomTag(outputfilePath, "0008,0060") == "MR"))
                {
                    Dicom.DicomFile dcmImage = Dicom.DicomFile.Open(outputfilePath);
                    DicomPixelData pixelData = DicomPixelData.Create(dcmImage.Dataset);
                    // Frame 0 gives the size of one frame. The zero buffer holds as many frames as
                    // the header counts, so its dimensions and number of frames still fit.
                    var originalRawBytes = pixelData.GetFrame(0).Data;
                    // For example, a 512 x 512 frame with 2 bytes per pixel is 524,288 bytes, so 3
                    // frames give a buffer of 1,572,864 zero bytes.
                    var modifiedRawBytes = new byte[originalRawBytes.Length * pixelData.NumberOfFrames];
                    for (int i = 0; i < modifiedRawBytes.Length; i++)
                    {
                        modifiedRawBytes[i] = 0;
                    }
                    var modified = new MemoryByteBuffer(modifiedRawBytes);
                    // The zero bytes replace the pixel data as OB; the temporary-file step below
                    // then swaps the saved file into place.
                    dcmImage.Dataset.AddOrUpdatePixelData(Dicom.DicomVR.OB, modified);
                    dcmImage.Save(outputfilePath + "deleteMGdelete");
                    File.Delete(outputfilePath);
                    File.Move(outputfilePath + "deleteMGdelete", outputfilePath);
                }
            }

            if (anonymizeSuccess)
            {
                // The run counter is raised only when IDs were generated from it, so the next run
                // produces different IDs. OnClosing saves the counter.
                if (patientIdTextBox.Text == "" && PatStay_CheckBox.IsChecked == false) IDchangeCount.Text = (int.Parse(IDchangeCount.Text) + 1).ToString();
                ShowLogMsg("Anonymization completed successfully.");
                ShowLogMsg("");
                ProgressTextBlock.Text = "Anonymization completed successfully";
                progressBar.Value = 100;
            }
            else
            {
                ShowLogMsg("Anonymization completed with Erros.");
                ShowLogMsg("");
                ProgressTextBlock.Text = "Anonymization completed with Errors";
                progressBar.Value = 100;
            }
            runButton.IsEnabled = true;
        }

        /// <summary>
        /// Appends one line to the log, then moves the caret and the view to the end so the newest
        /// line stays visible.
        /// </summary>
        private void ShowLogMsg(string text)
        {
            logTextBox.AppendText(text + "\n");
            logTextBox.SelectionStart = logTextBox.Text.Length;
            logTextBox.ScrollToEnd();
        }

        /// <summary>
        /// Saves the text of the overwrite fields and the run counter. The folder and template
        /// settings assigned elsewhere are saved by the same call, so none of them are kept unless
        /// the window closes normally.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Settings.Default.Linac = newLinacTextBox.Text;
            Settings.Default.Comment = newPlanCommentTextBox.Text;
            Settings.Default.DeviceNumber = newDeviceIDTextBox.Text;
            Settings.Default.ModelName = newManuModelTextBox.Text;
            Settings.Default.IDchangeCount = IDchangeCount.Text;
            Settings.Default.Save();
            base.OnClosing(e);

        }

        /// <summary>
        /// Opens the folder picker at the current input folder. Only a confirmed choice changes the
        /// field, the display and the setting; cancelling leaves all three as they were.
        /// </summary>
        private void SetInputFolderButton_Click(object sender, RoutedEventArgs e)
        {
            var localPath = new VistaFolderBrowserDialog();

            localPath.Description = "Select DICOM File input folder";
            localPath.SelectedPath = inputFolderPath;
            localPath.ShowNewFolderButton = true;
            localPath.UseDescriptionForTitle = true;

            if (localPath.ShowDialog() == true)
            {
                inputFolderPath = localPath.SelectedPath;
                pathInputTextBlock.Text = inputFolderPath;
                Settings.Default.Input = inputFolderPath;
                ShowLogMsg("\nnew Input path: " + inputFolderPath + "\n");
            }
        }

        /// <summary>
        /// Works the same way as the input picker, but for the output folder. The chosen folder is
        /// created by the folder dialog or later by Anonymize_Progress.
        /// </summary>
        private void SetOutputFolderButton_Click(object sender, RoutedEventArgs e)
        {
            var localPath = new VistaFolderBrowserDialog();

            localPath.Description = "Select DICOM File output folder";
            localPath.SelectedPath = outputFolderPath;
            localPath.ShowNewFolderButton = true;
            localPath.UseDescriptionForTitle = true;

            if (localPath.ShowDialog() == true)
            {
                outputFolderPath = localPath.SelectedPath;
                pathOutputTextBlock.Text = outputFolderPath;
                Settings.Default.Output = outputFolderPath;
                ShowLogMsg("\nnew Output path: " + outputFolderPath + "\n");
            }
        }

        /// <summary>
        /// Replaces every character that is not allowed in a file name with '_'; for example,
        /// "a/b:c" becomes "a_b_c". Path separators are among those characters, so a value cannot
        /// add folder levels.
        /// </summary>
        public string MakeFilenameValid(string s)
        {
            char[] arr = Path.GetInvalidFileNameChars();
            foreach (char arrchr in arr) { s = s.Replace(arrchr, '_');}
            return s;
        }

        /// <summary>
        /// After the file-name cleanup, a segment that consists only of dots, such as "." or "..",
        /// has its dots turned into underscores so it cannot name the current or parent folder. A
        /// segment like "1.2" and an empty string are returned unchanged.
        /// </summary>
        private string MakePathSegmentValid(string s)
        {
            s = MakeFilenameValid(s);
            return (s.Length > 0 && s.Trim('.').Length == 0) ? s.Replace('.', '_') : s;
        }

        //DICOM reader functions

        private string DumpSingleDicomTag(string dicomFile, string tagNumber)
        {
            // Returns the tag's value as a string, or "fail" if opening the file or reading the
            // tag throws. Callers use "fail" both as the not-DICOM filter and as the marker for a
            // value that cannot be restored.
            string tag_data = "empty";
            try
            {
                // Large values are loaded only when accessed, so checking one tag across a whole
                // folder does not read all the pixel data.
                var dataset = Dicom.DicomFile.Open(dicomFile, Encoding.UTF8, null, FileReadOption.ReadLargeOnDemand).Dataset;
                Dicom.DicomTag tagName = Dicom.DicomTag.Parse(tagNumber);
                tag_data = dataset.GetString(tagName);
            }
            catch
            {
                tag_data = "fail";
            }
            return tag_data;
        }

        /// <summary>
        /// Builds the grouping key "name_ID_modality" used by the peak buttons, or returns "fail"
        /// if any of the three values cannot be read.
        /// </summary>
        private string DumpPeakDicomTags(string dicomFile)
        {
            string tag_data = "empty";
            try
            {
                var dataset = Dicom.DicomFile.Open(dicomFile, FileReadOption.ReadLargeOnDemand).Dataset;
                Dicom.DicomTag tagName = Dicom.DicomTag.Parse("0010,0010");
                string pn = dataset.GetString(tagName);
                Dicom.DicomTag tagNumber = Dicom.DicomTag.Parse("0010,0020");
                string pid = dataset.GetString(tagNumber);
                Dicom.DicomTag tagmod = Dicom.DicomTag.Parse("0008,0060");
                string mod = dataset.GetString(tagmod);
                tag_data = pn + "_" + pid + "_" + mod;
            }
            catch
            {
                tag_data = "fail";
            }
            return tag_data;
        }

        /// <summary>
        /// Builds a UID from the root, a time stamp and the decimal digits of a new GUID, limited
        /// to 60 characters.
        /// </summary>
        private string GenerateClassUID(string orgroot)
        {
            DateTime aDate = DateTime.Now;
            // The date parts are not zero-padded, so different times can give the same digits. The
            // digits of a new GUID are appended to set the results apart. No part begins with a
            // zero, as a UID requires. The result is cut to 60 characters.
            string timeStamp = aDate.Month.ToString() + aDate.Day.ToString() + "." + long.Parse(aDate.Hour.ToString() + aDate.Minute.ToString() + aDate.Second.ToString() + aDate.Millisecond.ToString());
            // Only the GUID's decimal digits are kept, and leading zeros are trimmed; for example,
            // "0a1b..." contributes "1...".
            string guidDigits = string.Concat(Guid.NewGuid().ToString().Where(char.IsDigit)).TrimStart('0');
            string retval = orgroot + "." + timeStamp + "." + guidDigits;
            retval = (retval.Length > 60) ? retval.Substring(0, 60) : retval;
            return retval;
        }

        /// <summary>
        /// Builds a UID for new instances from the root, a time stamp with the seconds placed
        /// before the minutes, and GUID digits.
        /// </summary>
        private string GenerateInstanceUID(string orgroot)
        {
            DateTime aDate = DateTime.Now;
            // The result is cut to 64 characters, the DICOM maximum for a UID. Month, day and time
            // parts are not zero-padded, and no part begins with a zero, as a UID requires.
            string timeStamp = aDate.Month.ToString() + aDate.Day.ToString() + "." + long.Parse(aDate.Hour.ToString() + aDate.Second.ToString() + aDate.Minute.ToString() + aDate.Millisecond.ToString());
            // Only the decimal digits of the GUID are kept, because a UID may contain only digits
            // and dots. Its version digit 4 keeps the part from being empty.
            string guidDigits = string.Concat(Guid.NewGuid().ToString().Where(char.IsDigit)).TrimStart('0');
            // For example, month 11 and day 2 give "112". Hour 0, second 5, minute 7 and
            // millisecond 40 give "05740", which long.Parse turns into 5740, dropping the leading
            // zero. The time part is therefore "112.5740", followed by the GUID digits.
            string retval = orgroot + "." + timeStamp + "." + guidDigits;
            retval = (retval.Length > 64) ? retval.Substring(0, 64) : retval;
            return retval;
        }

        /// <summary>
        /// Lists the input files and logs how many files and distinct patients there are, followed
        /// by one line per distinct name, ID and modality with its count.
        /// </summary>
        private async void PeakInputFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(inputFolderPath))
            {
                var dir = inputFolderPath;
                var toAnonymize = Enumerable.Empty<string>();
                if (subDirCheckBox.IsChecked == false)
                {
                    toAnonymize = Directory.GetFiles(dir).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
                }
                else
                {
                    toAnonymize = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
                }

                List<string> patList = new List<string>();
                foreach (var file in toAnonymize)
                {
                    patList.Add(DumpSingleDicomTag(file, "0010,0020"));
                }
                patList = patList.Distinct().ToList();

                // Counting enumerates the lazy file list once more, so every file is opened again
                // for the filter.
                int np = toAnonymize.Count();

                ShowLogMsg("\nNew Input-Peaking has started.");
                ShowLogMsg("Number of DICOM files for peaking: " + np + " (Patients: " + patList.Count() + ")\n");

                if (np > 0)
                {
                    ShowLogMsg("");
                    int count = 1;
                    List<string> peakList = new List<string>();
                    foreach (var file in toAnonymize)
                    {
                        try
                        {
                            // Each read runs on a worker thread but is awaited before the next one
                            // starts, so the list is never changed by two tasks at the same time.
                            await Task.Run(() => peakList.Add(DumpPeakDicomTags(file) + "_#"));
                            progressBar.Value = count * 100 / np;
                            ProgressTextBlock.Text = "Reading DICOM-Files....";
                            count++;
                        }
                        catch
                        {
                            ShowLogMsg("Error reading " + file);
                            count++;
                        }
                    }
                    // Identical keys are counted together and printed as the key followed by its
                    // count, for example "NAME_ID_CT_#42".
                    var query = peakList.GroupBy(x => x, (y, z) => new { Name = y, Count = z.Count() });
                    foreach (var item in query)
                    {
                        ShowLogMsg(item.Name + item.Count);
                    }
                    progressBar.Value = 0;
                    ProgressTextBlock.Text = "DICOM-Peak finished - Press Start to begin Anonymization";
                }
                else
                { ShowLogMsg("No Dicom-Peak possible. Folder does not contain Dicom-Files."); }
            }
            else
            { ShowLogMsg("No Dicom-Peak possible. Folder does not exist."); }
        }

        /// <summary>
        /// Works like the input peak, but over the output folder, using the same subfolder option.
        /// </summary>
        private async void PeakOutputFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputFolderPath))
            {
                var dir = outputFolderPath;
                var toAnonymize = Enumerable.Empty<string>();
                if (subDirCheckBox.IsChecked == false)
                {
                    toAnonymize = Directory.GetFiles(dir).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
                }
                else
                {
                    toAnonymize = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
                }

                List<string> patList = new List<string>();
                foreach (var file in toAnonymize)
                {
                    patList.Add(DumpSingleDicomTag(file, "0010,0020"));
                }
                patList = patList.Distinct().ToList();

                int np = toAnonymize.Count();

                ShowLogMsg("\nNew Output-Peaking has started.");
                ShowLogMsg("Number of DICOM files for peaking: " + np + " (Patients: " + patList.Count() + ")\n");

                if (np > 0)
                {
                    ShowLogMsg("");
                    int count = 1;
                    List<string> peakList = new List<string>();
                    foreach (var file in toAnonymize)
                    {
                        try
                        {
                            // The file is also parsed with EvilDICOM first; a file it cannot parse
                            // goes to the catch and is logged instead of counted.
                            var dcm = DICOMObject.Read(file);
                            await Task.Run(() => peakList.Add(DumpPeakDicomTags(file) + "_#"));
                            progressBar.Value = count * 100 / np;
                            ProgressTextBlock.Text = "Reading DICOM-Files....";
                            count++;
                        }
                        catch
                        {
                            ShowLogMsg("Error reading " + file);
                            count++;
                        }
                    }
                    var query = peakList.GroupBy(x => x, (y, z) => new { Name = y, Count = z.Count() });
                    foreach (var item in query)
                    {
                        ShowLogMsg(item.Name + item.Count);
                    }
                    progressBar.Value = 0;
                    ProgressTextBlock.Text = "DICOM-Peak finished - Press Start to begin Anonymization";
                }
                else
                { ShowLogMsg("No Dicom-Peak possible. Folder does not contain Dicom-Files."); }
            }
            else
            { ShowLogMsg("No Dicom-Peak possible. Folder does not exist."); }
        }

        /// <summary>
        /// Counts plans only, grouped by patient name, patient ID and treatment machine, so the log
        /// shows which machines the plans in the input folder use.
        /// </summary>
        private async void PeakLinacFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(inputFolderPath))
            {
                var dir = inputFolderPath;
                var toAnonymize = Enumerable.Empty<string>();
                if (subDirCheckBox.IsChecked == false)
                {
                    // Here the filter keeps only files whose modality reads "RTPLAN", instead of
                    // any readable modality.
                    toAnonymize = Directory.GetFiles(dir).Where(f => DumpSingleDicomTag(f, "0008,0060") == "RTPLAN" & !Path.GetFileName(f).Contains("_ignore"));
                }
                else
                {
                    toAnonymize = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => DumpSingleDicomTag(f, "0008,0060") == "RTPLAN" & !Path.GetFileName(f).Contains("_ignore"));
                }


                List<string> patList = new List<string>();
                foreach (var file in toAnonymize)
                {
                    patList.Add(DumpSingleDicomTag(file, "0010,0020"));
                }
                patList = patList.Distinct().ToList();

                int np = toAnonymize.Count();

                ShowLogMsg("\nNew Linac-Peaking has started.");
                ShowLogMsg("Number of plans for peaking: " + np + " (Patients: " + patList.Count() + ")\n");

                if (np > 0)
                {
                    ShowLogMsg("");
                    int count = 1;
                    List<string> peakList = new List<string>();
                    foreach (var file in toAnonymize)
                    {
                        try
                        {
                            var dcm = DICOMObject.Read(file);
                            // A plan without one of these three elements throws, and the plan is
                            // logged as an error instead of counted.
                            await Task.Run(() => peakList.Add(dcm.FindFirst(TagHelper.PatientName).DData.ToString() + "_" + dcm.FindFirst(TagHelper.PatientID).DData.ToString() + "_" + dcm.FindFirst(TagHelper.TreatmentMachineName).DData.ToString() + "_#"));
                            progressBar.Value = count * 100 / np;
                            ProgressTextBlock.Text = "Reading Plan-Files....";
                            count++;
                        }
                        catch
                        {
                            ShowLogMsg("Error reading " + file);
                            count++;
                        }
                    }
                    var query = peakList.GroupBy(x => x, (y, z) => new { Name = y, Count = z.Count() });
                    foreach (var item in query)
                    {
                        ShowLogMsg(item.Name + item.Count);
                    }
                    progressBar.Value = 0;
                    ProgressTextBlock.Text = "Linac-Peak finished - Press Start to begin Anonymization";
                }
                else
                { ShowLogMsg("No Linac-Peak possible. Folder does not contain Plan-Files."); }
            }
            else
            { ShowLogMsg("No Dicom-Peak possible. Folder does not exist."); }
        }

        // Menu item commands
        private void AboutMe_Click(object sender, RoutedEventArgs e)
        {
            // Shows a fixed text in a resizable message box.
            FlexibleMessageBox.Show("See more of my apps on GitHub:\n\nhttps://code.example/sample-author\n\nPersonal information can be found on my LinkedIn:\n\nhttps://profile.example/sample-author\n\nHave fun.\nSam", "About me");
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Disclaimer_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("This program is not tested for commercial or clinical use.\n\nYou use it at your own risk, and you are responsible for the interpretation of any results.", "Disclaimer");
        }

        private void ExplanationCK_Click(object sender, RoutedEventArgs e)
        {
            // The menu item is highlighted and the explanation shown only while the CyberKnife
            // option is on; turning it off just resets the background.
            if (CK_CheckBox.IsChecked == true)
            {
                ExperimentalMenuItem.Background = Brushes.LightSteelBlue;
                FlexibleMessageBox.Show("Be aware that this feature is only tested for a specific CyberKnife DICOM export and \n" +
                    "may not achieve the desired result in your case.\n\n" +
                    "To reduce the likelihood of errors, please note the following:\n\n" +
                    " - enable 'Create Dummy-Plans'\n" +
                    " - no RP-File for CyberKnife-Dose and -StructureSet should be present\n" +
                    " - DICOM-Tag (0008,1090) of the RD-File has to contain 'CyberKnife' in some way\n" +
                    " - the original RD-File has to be edited. Therefore a safety copy will be created in the input folder.", "Explanation");
            }
            else
            {
                ExperimentalMenuItem.Background = Brushes.GhostWhite;
            }
        }

        //Dummy RP generation
        private async void DummyFileButton_RightClick(object sender, MouseButtonEventArgs e)
        {
            // Runs the same dummy-plan pass as Start, step for step, but without the anonymization
            // afterwards. It reacts only to a right-click made while dummy creation is enabled,
            // and it re-enables Start itself when the pass is done.
            if (e.RightButton == MouseButtonState.Pressed && TryDummyCheckBox.IsChecked == true)
            {
                progressBar.Value = 0;
                runButton.IsEnabled = false;

                int count = 0;
                var dir = inputFolderPath;
                var toAnonymize = Enumerable.Empty<string>();
                if (subDirCheckBox.IsChecked == false)
                {
                    toAnonymize = Directory.GetFiles(dir).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
                }
                else
                {
                    toAnonymize = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
                }
                var npDose = toAnonymize.Where(x => DumpSingleDicomTag(x, "0008,0060") == "RTDOSE").Count();

                ShowLogMsg("New Dummy-Plan creation progress has started\n");

                ProgressTextBlock.Text = "Processing Dose-Files for Dummy-Plan creation ....";
                foreach (var dose in toAnonymize.Where(x => DumpSingleDicomTag(x, "0008,0060") == "RTDOSE"))
                {
                    if (DumpSingleDicomTag(dose, "0008,1090").ToLower().Replace(" ", "").Contains("cyberknife") && CK_CheckBox.IsChecked == true)
                    {
                        // backup copy of D-File before convert
                        string ignoreCopyPath = Path.Combine(Path.GetDirectoryName(dose), "_ignore_original_" + Path.GetFileName(dose));
                        if (File.Exists(ignoreCopyPath))
                        {
                            // nothing
                        }
                        else
                        {
                            File.Copy(dose, ignoreCopyPath);
                        }

                        var dcm = DICOMObject.Read(dose);

                        dcm.Remove("300C0060");
                        dcm.Remove("300C0002");
                        dcm.Remove("30040050");
                        dcm.Remove("30040008");
                        dcm.Remove("30040040");
                        dcm.Remove("30040042");

                        dcm.FindFirst(TagHelper.DoseSummationType).DData = "PLAN";

                        string orgroot = "1.2.666.11111";
                        var sequence = new Sequence() { Tag = TagHelper.ReferencedRTPlanSequence };
                        List<DICOMObject> items = new List<DICOMObject>();

                        var item = new DICOMObject();

                        item.Add(new UniqueIdentifier() { Tag = TagHelper.ReferencedSOPClassUID, DData = "1.2.840.10008.5.1.4.1.1.481.5" });
                        item.Add(new UniqueIdentifier() { Tag = TagHelper.ReferencedSOPInstanceUID, DData = GenerateInstanceUID(orgroot) });
                        items.Add(item);
                        sequence.SetData(items.ToArray());
                        dcm.ReplaceOrAdd(sequence);
                        dcm.Write(dose);
                        ShowLogMsg(" CyberKnife-Dose " + Path.GetFileName(dose) + " was successfully converted.");

                    }
                    count++;
                    try
                    {
                        Dicom.DicomFile dosedcm = Dicom.DicomFile.Open(dose);
                        string refplanSOP = dosedcm.Dataset.GetSequence(Dicom.DicomTag.ReferencedRTPlanSequence).First().GetString(Dicom.DicomTag.ReferencedSOPInstanceUID);
                        //progress              
                        await Task.Delay(1);
                        // Same integer percentage as in the Start pass: the second of three doses
                        // shows 66.
                        progressBar.Value = count * 100 / npDose;

                        bool foundplan = false;
                        foreach (var plan in toAnonymize.Where(x => DumpSingleDicomTag(x, "0008,0060") == "RTPLAN"))
                        {
                            var plandcm = DICOMObject.Read(plan);
                            string planSOP = plandcm.FindFirst(TagHelper.SOPInstanceUID).DData.ToString();

                            if (refplanSOP == planSOP)
                            {
                                foundplan = true;
                                break;
                            }
                        }

                        if (foundplan == false)
                        {
                            //dose has no plan - try to create a dummy-plan based on the RP-template 
                            string ssSOP = "";
                            string doseSOP = DumpSingleDicomTag(dose, "0008,0018");
                            string doseStudyUID = DumpSingleDicomTag(dose, "0020,000D");
                            string frameUID = DumpSingleDicomTag(dose, "0020,0052");
                            bool foundss = false;
                            foreach (var ss in toAnonymize.Where(x => DumpSingleDicomTag(x, "0008,0060") == "RTSTRUCT"))
                            {

                                var ssdcm = DICOMObject.Read(ss);
                                string refFrameUID = ssdcm.FindFirst(TagHelper.FrameOfReferenceUID).DData.ToString();

                                if (refFrameUID == frameUID)
                                {
                                    ssSOP = ssdcm.FindFirst(TagHelper.SOPInstanceUID).DData.ToString();
                                    foundss = true;
                                    break;

                                }
                            }
                            if (foundss == false)
                            {
                                MessageBox.Show("No dummy-Plan for " + Path.GetFileName(dose) + " could be created because no suitable StructureSet was found.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            else
                            {
                                string dummyFName = "RP_Dummy_" + Path.GetFileName(dose);
                                string dummyFullpath = Path.Combine(Path.GetDirectoryName(dose), dummyFName);
                                if (System.IO.File.Exists(dummyFullpath)) System.IO.File.Delete(dummyFullpath);
                                System.IO.File.Copy(TemplateLocationTextBox.Text, dummyFullpath);
                                var dummydcm = DICOMObject.Read(dummyFullpath);
                                dummydcm.FindFirst(TagHelper.SOPInstanceUID).DData = refplanSOP;
                                dummydcm.FindFirst(TagHelper.RTPlanLabel).DData = "Dummy_" + DummyCount.Text;
                                // The counter is raised for every dummy created, so dummies made
                                // by right-click runs and by Start runs never share a label within
                                // one session.
                                DummyCount.Text = (int.Parse(DummyCount.Text) + 1).ToString();
                                dummydcm.FindFirst(TagHelper.FrameOfReferenceUID).DData = frameUID;
                                if (dummydcm.FindFirst("300A0013") is AbstractElement<string>)
                                {
                                    dummydcm.FindFirst("300A0013").DData = doseSOP;
                                }
                                if (dummydcm.FindFirst("300A0016") is AbstractElement<string>)
                                {
                                    dummydcm.FindFirst("300A0016").DData = "PTV";
                                }
                                dummydcm.FindFirst(TagHelper.PatientID).DData = DumpSingleDicomTag(dose, "0010,0020");
                                dummydcm.FindFirst(TagHelper.PatientName).DData = DumpSingleDicomTag(dose, "0010,0010");

                                if (anonymizeFileNamesCheckBox.IsChecked == false)
                                {
                                    var planDescr = new ShortText
                                    {
                                        DData = "Dummy-Plan for RD-File: " + Path.GetFileNameWithoutExtension(dose),
                                        Tag = TagHelper.RTPlanDescription,
                                    };
                                    dummydcm.ReplaceOrAdd(planDescr);
                                }

                                var sequence = new Sequence() { Tag = TagHelper.ReferencedStructureSetSequence };
                                List<DICOMObject> items = new List<DICOMObject>();

                                var item = new DICOMObject();

                                item.Add(new UniqueIdentifier() { Tag = TagHelper.ReferencedSOPClassUID, DData = "1.2.840.10008.5.1.4.1.1.481.3" });
                                item.Add(new UniqueIdentifier() { Tag = TagHelper.ReferencedSOPInstanceUID, DData = ssSOP });
                                items.Add(item);
                                sequence.SetData(items.ToArray());
                                dummydcm.ReplaceOrAdd(sequence);
                                dummydcm.FindFirst(TagHelper.StudyInstanceUID).DData = doseStudyUID;
                                dummydcm.Write(dummyFullpath);

                                ShowLogMsg(" Dummy-Plan for " + Path.GetFileName(dose) + " was successfully created.");
                            }
                        }

                    }
                    catch
                    {
                        MessageBox.Show("No Dummy-Plan for " + Path.GetFileName(dose) + " could be created because of an unknown error.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                ShowLogMsg("\nDummy-Plan creation progress completed");
                // Start is re-enabled here because no anonymization follows this pass.
                runButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Lets the user choose the plan template. A file is accepted only if it can be read and
        /// its modality is "RTPLAN"; otherwise a message is shown and the previous template stays.
        /// </summary>
        private void DummyFileButton_Click(object sender, RoutedEventArgs e)
        {
            var RPlocation = new VistaOpenFileDialog();
            RPlocation.Multiselect = false;
            RPlocation.Title = "Select RP-Dummy-Template";

            if (System.IO.File.Exists(Settings.Default.Dummy))
            {
                RPlocation.FileName = Settings.Default.Dummy;
            }
            else
            {
                // Without a saved template, the dialog starts at the Desktop folder path.
                RPlocation.FileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            RPlocation.Filter = "DICOM files (*.dcm)|*.dcm|All Files (*.*)|*.*";
            if (RPlocation.ShowDialog() == true)
            {
                try
                {
                    var rpDummy = DICOMObject.Read(RPlocation.FileName);
                    // A file that cannot be read as DICOM, or that lacks a modality, throws and
                    // lands in the catch below.
                    if (rpDummy.FindFirst(TagHelper.Modality).DData.ToString() == "RTPLAN")
                    {
                        TemplateLocationTextBox.Text = RPlocation.FileName;
                        Settings.Default.Dummy = RPlocation.FileName;
                        ShowLogMsg("new RP-Dummy-Template: " + RPlocation.FileName);
                        ChangeDummyTemplateButton.Background = Brushes.LawnGreen;
                    }
                    else
                    {
                        MessageBox.Show("The selected DICOM file does not have the required 'RTPLAN' modality.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                }
                catch
                {
                    MessageBox.Show("DICOM reading failed", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void TryDummyCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The template button turns green only if the file in the text box exists, can be read
            // and has modality "RTPLAN"; in every other case it turns red.
            if (System.IO.File.Exists(TemplateLocationTextBox.Text))
            {
                try
                {
                    var rpDummy = DICOMObject.Read(TemplateLocationTextBox.Text);
                    if (rpDummy.FindFirst(TagHelper.Modality).DData.ToString() == "RTPLAN")
                    {
                        ChangeDummyTemplateButton.Background = Brushes.LawnGreen;

                    }
                    else
                    {
                        ChangeDummyTemplateButton.Background = Brushes.PaleVioletRed;
                    }
                }
                catch
                {
                    ChangeDummyTemplateButton.Background = Brushes.PaleVioletRed;
                }
            }
            else
            {
                ChangeDummyTemplateButton.Background = Brushes.PaleVioletRed;
            }
        }

        //Dev - replace RD
        private void selectDevFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user choose a dose template. A file is accepted only if it can be read and
            // its modality is "RTDOSE"; the choice is stored in the settings and logged.
            var RDlocation = new VistaOpenFileDialog();
            RDlocation.Multiselect = false;
            RDlocation.Title = "Select Dev-File-Template";

            if (System.IO.File.Exists(Settings.Default.DevFile))
            {
                RDlocation.FileName = Settings.Default.DevFile;
            }
            else
            {
                RDlocation.FileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            RDlocation.Filter = "DICOM files (*.dcm)|*.dcm|All Files (*.*)|*.*";
            if (RDlocation.ShowDialog() == true)
            {
                try
                {
                    var rdDev = DICOMObject.Read(RDlocation.FileName);
                    if (rdDev.FindFirst(TagHelper.Modality).DData.ToString() == "RTDOSE")
                    {
                        selectedDevFileTextBox.Text = RDlocation.FileName;
                        Settings.Default.DevFile = RDlocation.FileName;
                        ShowLogMsg("new Dev-File-Template: " + RDlocation.FileName);
                        selectDevFileButton.Background = Brushes.LawnGreen;
                    }
                    else
                    {
                        MessageBox.Show("The selected DICOM file does not have the required 'RTDOSE' modality.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                }
                catch
                {
                    MessageBox.Show("DICOM reading failed", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void DevButton_Click(object sender, RoutedEventArgs e)
        {
            // Logs the path of every file that passes the usual filter, with or without
            // subfolders, without changing anything.
            var inputFolder = inputFolderPath;
            var toAnonymize = Enumerable.Empty<string>();
            if (subDirCheckBox.IsChecked == false)
            {
                toAnonymize = Directory.GetFiles(inputFolder).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
            }
            else
            {
                toAnonymize = Directory.GetFiles(inputFolder, "*", SearchOption.AllDirectories).Where(f => DumpSingleDicomTag(f, "0008,0060") != "fail" & !Path.GetFileName(f).Contains("_ignore"));
            }

            foreach (var f in toAnonymize)
            {

                try
                {
                    ShowLogMsg(f);
                }
                catch { }
            }
        }
    }
}
