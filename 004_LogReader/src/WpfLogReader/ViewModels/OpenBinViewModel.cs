/*
 * Lets the user pick a .bin journal and a folder of .cfg files, then lists only the configs whose
 * key appears in the journal. Choosing a journal reads one 32-bit key from each 64-byte record
 * into BinHashes, then points CfgFolderPath at the journal's folder. Each folder change rescans
 * the folder, builds a CfgVM for each .cfg file and keeps those whose Hash is in BinHashes. The
 * folder and close commands stay disabled until a journal is chosen, and closing sets the dialog
 * result to true.
 */
using ExtUtility;
using LogReader.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace LogReader.ViewModels
{
    public class CfgVM
    {
        /// <summary>
        /// Reads the file as code page 1251 text to find the object name; the key comes from
        /// CRC_Asm.GetKeyFromFile, and new entries start selected.
        /// </summary>
        public CfgVM(string path)
        {
            Name = Path.GetFileName(path);
            Hash = CRC_Asm.GetKeyFromFile(path);
            FilePath = path;
            IsSelected = true;
            // Multiline lets ^ and $ match each line, so the name is the text after @OBJECT on the
            // first such line; $ stops before \n but not \r, hence the Replace. Without a match
            // the group value is empty, so ObjectName becomes an empty string.
            ObjectName = new Regex(@"^@OBJECT(?<name>.+)$", RegexOptions.Multiline | RegexOptions.Compiled)
                .Match(File.ReadAllText(path, Encoding.GetEncoding(1251)))
                .Groups["name"].Value.Replace("\r", "");
        }
        public string Name { get; set; }
        public string ObjectName { get; set; }
        public int Hash { get; set; }
        /// <summary>
        /// Gives at least two uppercase hex digits: 10 gives "0A", 4660 gives "1234", and a
        /// negative key shows all eight digits.
        /// </summary>
        public string HexHash => Hash.ToString("X2");
        public string FilePath { get; set; }
        public bool IsSelected { get; set; }
        public bool IsUsed { get; set; }
    }


    public class OpenBinViewModel : BaseViewModel
    {
        private string _binPath;
        public ICommand OpenBinCommand { get; }
        private bool _isBinSelected = false;
        private ObservableCollection<int> _binHashes = new ObservableCollection<int>();

        private string _cfgFolderPath;
        public ICommand OpenCfgCommand { get; }
        private ObservableCollection<CfgVM> _cfgList = new ObservableCollection<CfgVM>();

        public ICommand CloseWindowCommand { get; }


        public OpenBinViewModel()
        {
            OpenBinCommand = new LambdaCommand(OnOpenBinCommandExecuted, CanOpenBinCommandExecute);
            OpenCfgCommand = new LambdaCommand(OnOpenCfgCommandExecuted, CanOpenCfgCommandExecute);
            // Reuses the folder command's check, so the window can only be closed with a result
            // once a journal is selected.
            CloseWindowCommand = new LambdaCommand(OnCloseWindowExecuted, CanOpenCfgCommandExecute);
        }

        public string BinPath
        {
            get => _binPath;
            set
            {
                if (Set(ref _binPath, value)) 
                { 
                    // Keys are loaded first because LoadCfg filters against BinHashes; assigning
                    // CfgFolderPath afterwards rescans a different folder through its setter.
                    LoadBin();
                    if (CfgFolderPath == Path.GetDirectoryName(value)) LoadCfg(); // та же папка: список по ключам нового журнала
                    CfgFolderPath = Path.GetDirectoryName(value);
                }
            }
        }
        public string CfgFolderPath
        {
            get => _cfgFolderPath;
            set
            {
                if (Set(ref _cfgFolderPath, value))
                {
                    LoadCfg();
                }
            }
        }

        public bool IsBinSelected
        {
            get => _isBinSelected;
            private set { Set(ref _isBinSelected, value); }
        }

        public ObservableCollection<CfgVM> CfgList
        {
            get => _cfgList;
            set
            {
                Set(ref _cfgList, value);
            }
        }

        public ObservableCollection<int> BinHashes
        {
            get => _binHashes;
            set
            {
                Set(ref _binHashes, value);
            }
        }

        private bool CanOpenBinCommandExecute(object p) => true;
        private void OnOpenBinCommandExecuted(object p)
        {
            using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.Filter = "bin files (*.bin)|*.bin";
                openFileDialog.FilterIndex = 1;
                openFileDialog.RestoreDirectory = true;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Enables the folder and close commands, whose checks read this flag.
                    IsBinSelected = true;
                    BinPath = openFileDialog.FileName;
                }
            }
        }

        private bool CanOpenCfgCommandExecute(object p) => IsBinSelected;
        private void OnOpenCfgCommandExecuted(object p)
        {
            using (var folderBrowseDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (folderBrowseDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    CfgFolderPath = folderBrowseDialog.SelectedPath;
                }
            }
        }

        private void OnCloseWindowExecuted(object p)
        {
            var window = p as Window;
            window.DialogResult = true;
            window.Close();
        }

        private void LoadCfg()
        {
            // A missing folder leaves CfgList as it was.
            if(Directory.Exists(CfgFolderPath))
            {
                var files = Directory.GetFiles(CfgFolderPath);
                var list = new ObservableCollection<CfgVM>();
                foreach (string file in files)
                {
                    var ext = Path.GetExtension(file);
                    // The match is case-sensitive, so a file ending in ".CFG" is skipped.
                    if(ext == ".cfg")
                    {
                        var cfg = new CfgVM(file);
                        // Only configs whose key occurs in the loaded journal are listed; before
                        // any journal is loaded BinHashes is empty, so the list ends up empty.
                        if (BinHashes.Contains(cfg.Hash))
                        {
                            list.Add(cfg);
                        }
                    }
                }
                CfgList = list;
            }
        }

        private void LoadBin()
        {
            if (File.Exists(BinPath))
            {
                var list = new List<int>();
                using (var binReader = new BinaryReader(File.Open(BinPath, FileMode.Open, FileAccess.Read)))
                {
                    var end = binReader.BaseStream.Length;
                    // Integer division counts whole 64-byte records only: a 200-byte file gives 3
                    // records and its last 8 bytes are ignored. The length check below guards
                    // against a short read.
                    for (int i = 0; i < end/64; i++)
                    {
                        var idEvent = binReader.ReadBytes(64);
                        if(idEvent.Length == 64)
                        {
                            var idEventBitArray = new BitArray(idEvent);
                            // The segment helper is given 64 and 32, and the resulting bits are
                            // read as a uint and cast to int so they compare with CfgVM.Hash.
                            idEventBitArray = BitArrayUtility.GetSegmentFromBitArray(idEventBitArray, 64, 32);
                            list.Add((int)BitArrayUtility.GetUintFromBitArray(idEventBitArray));
                        }
                    }
                }
                // The whole collection is replaced, so bindings see the new keys through the
                // property setter.
                BinHashes = new ObservableCollection<int>(list);
            }
        }
    }
}
