/*
 * Models the register map of one gateway device. Per-device-type tables give the ID ranges of the
 * IO-Link, integer, float, second-integer and virtual registers, and currentDeviceType selects
 * which row every range property reads. SetupRegisters turns those ranges into LocalRegSet, one
 * presenter per valid ID with floats only at odd IDs, plus 50 display-order slots, while
 * InitializeVirtualRegisters builds a separate catalogue of named virtual registers. The two load
 * methods clear that state and overwrite presenters from a parsed configuration, and
 * AddElementsToSchema writes back only attributes that differ from LocalRegister.DefaultRegister,
 * together with the comma-separated display list. The layout must be set up first, by the
 * constructor or ChangeRegisterFile, because the loaders only accept IDs already in LocalRegSet,
 * and display slots validate through a static RegisterFile pointer shared by all instances.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    /// <summary>
    /// Besides change notification for the register collections, the firmware region near the end
    /// reduces per-register firmware data to one answer for the whole set: a minimum version, a
    /// reason, explanatory text and the device types that can take the configuration.
    /// </summary>
    public class RegisterFile : INotifyPropertyChanged, IMinFirmwareVersion
    {
        /// <summary>
        /// Progress sink for status strings such as "Parsing registers". The constructor sets it,
        /// and each load method overwrites it with its own argument, including null, so a later
        /// AddElementsToSchema reports to whatever sink the last load supplied.
        /// </summary>
        private IProgress<String> AddToAppWatcherAction;
        /// <summary>
        /// The handler that FileChangedHandler last attached to every presenter. It is kept so the
        /// setter can detach exactly that delegate before attaching a new one; null means nothing
        /// is attached.
        /// </summary>
        private EventHandler fileChangedHandler;

        //hack to enable tempfile instance
        internal FirmwareNotification.DXMPrefix currentDeviceType = FirmwareNotification.DXMPrefix.Unknown;

        #region Reset registers in options

        // Values come from the private key of firmware and match that keys setting for reset.  All 3 collections should have the same keys and that would match the device type.  
        public Dictionary<String, int[]> ResetRegisterOptions = new Dictionary<string, int[]>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), new int[]{ } },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), new int[]{ 846,847,848,849,850 } }, 
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), new int[]{ 846,847,848,849,850 } }, 
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), new int[]{ 846,847,848,849,850 } }, 
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), new int[]{ 846,847,848,849,850 } }, 
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), new int[]{ 846,847,848,849,850 } }, 
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), new int[]{ 846,847,848,849,850 } }, 
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), new int[]{ 846,847,848,849,850 } },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), new int[]{ 846,847,848,849,850 } },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), new int[]{ 846,847,848,849,850 } },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), new int[]{ 846,847,848,849,850 } },
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), new int[]{ 846,847,848,849,850 } },
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), new int[]{ 846,847,848,849,850 } },
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), new int[]{ 846,847,848,849,850 } },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), new int[]{ 12846,12847,12848,12849,12850 } },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), new int[]{ 846,847,848,849,850 } },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), new int[]{ 846,847,848,849,850 } },
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), new int[]{ 12846,12847,12848,12849,12850 } }
        };

        #endregion

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int?> FirstIOLinkRegisterOptions = new Dictionary<string, int?>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), null },      
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), null },    
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), null },      
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), null },      
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), null },     
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), null },     
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), null },     
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), null },       
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), null },      
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 1 }, 
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), null }, 
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), null },     
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 1 }
        }; 

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int?> LastIOLinkRegisterOptions = new Dictionary<string, int?>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), null },      
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), null },    
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), null },      
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), null },      
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), null },     
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), null },     
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), null },     
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), null },       
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), null },      
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 12000 }, 
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), null }, 
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), null },     
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 12000 }
        };


        /// <summary>
        /// Loop increment for the IO-Link range in SetupRegisters; 1 for every device type, so each
        /// ID from the first to the last IO-Link register gets its own presenter. Like the other
        /// tables, it needs a key for every device type currentDeviceType can take, or the lookup
        /// throws KeyNotFoundException.
        /// </summary>
        public Dictionary<String, int> IOLinkRegisterStepOptions = new Dictionary<string, int>   //in case it ever changes per product type, it's here
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 1 }
        };

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int> FirstIntRegisterOptions = new Dictionary<string, int>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 12001 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 12001 }
        };

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int> LastIntRegisterOptions = new Dictionary<string, int>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 900 },
            {  FirmwareNotification.DXMPrefix.DXMR50.ToString(), 900 },
            {  FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 900 },
            {  FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 12900 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 900 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 900 },
            {  FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 12900 }
        };

        /// <summary>
        /// Step shared by both integer ranges: SetupRegisters uses it for the first integer block
        /// and for the second integer set, so a change here affects both. With 1, a DXM100 gets
        /// presenters 1 through 900.
        /// </summary>
        public Dictionary<String, int> IntegerRegisterStepOptions = new Dictionary<string, int>  //in case it ever changes per product type, it's here
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 1 }
        };

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int> FirstFloatRegisterOptions = new Dictionary<string, int>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 13001 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 13001 }
        };

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int> LastFloatRegisterOptions = new Dictionary<string, int>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 1001 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 1899 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 1899 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 1899 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 4999 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 4999 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 4999 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 4999 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 4999 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 4999 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 4999 },
            {  FirmwareNotification.DXMPrefix.DXMR50.ToString(), 4999 },
            {  FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 4999 },
            {  FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 4999 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 16999 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 4999 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 4999 },
            {  FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 16999 }
        };

        /// <summary>
        /// Floats take two IDs, so with step 2 SetupRegisters creates presenters only at odd IDs:
        /// on a DXM100 that is 1001, 1003, … 1899, 450 registers. IsExactFloatReg and EnsureFloat
        /// use the same step to tell the odd first half from the even second half. For Unknown the
        /// range is the single ID 1001 with step 1, so the loop runs once.
        /// </summary>
        public Dictionary<String, int> FloatRegisterStepOptions = new Dictionary<string, int>  //in case it ever changes per product type, it's here
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 2 },
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 2 }
        };

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int?> SecondIntRegSetFirstOptions = new Dictionary<string, int?>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), null },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), null },  
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), null },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), null },  
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 5001 },  
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 5001 }, 
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 5001 }, 
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 5001 },  
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 5001 }, 
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 5001 }, 
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 5001 },   
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 5001 },                
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 5001 },              
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 5001 },              
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 17001 },             
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 5001 },              
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 5001 },                
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 17001 }             
        };

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int?> SecondIntRegSetLastOptions = new Dictionary<string, int?>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), null },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), null },  
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), null },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), null },   
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 8000 },  
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 8000 },  
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 8000 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 8000 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 8000 }, 
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 8000 }, 
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 8000 },    
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 8000 },                
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 8000 },              
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 8000 },              
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 20000 },             
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 8000 },              
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 8000 },                
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 20000 }            
        };

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int> FirstVirtualRegisterOptions = new Dictionary<string, int>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 22001 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 22001 }
        };

        //Keys for device type must be the same as used in FWNotification/private key
        public Dictionary<String, int> LastVirtualRegisterOptions = new Dictionary<string, int>
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 10001 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 42001 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 30001 },
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 42001 }
        };

        /// <summary>
        /// Step for the virtual range, 1 for every device type and read through
        /// VirtualRegisterStep. The virtual catalogue itself is built from fixed offsets in
        /// InitializeVirtualRegisters, not from this value.
        /// </summary>
        public Dictionary<String, int> VirtualRegisterStepOptions = new Dictionary<string, int>  //in case it ever changes per product type, it's here
        {
            { FirmwareNotification.DXMPrefix.Unknown.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM100A1.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM150.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM700.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200B2.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1200X2.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1000.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXM1500.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.R70ER.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50_1M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR50_2M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR904K.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR904M.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR90x.ToString(), 1 },
            { FirmwareNotification.DXMPrefix.DXMR1108K.ToString(), 1 }
        };

        /// <summary>
        /// Default input abstractions per device type as (label, number) pairs. Unlike the
        /// string-keyed range tables these are keyed by the enum value itself. The constructor
        /// fills them, and only the three DXMR50 types get entries: "Input 1" with 5 and "Input 2"
        /// with 6.
        /// </summary>
        public Dictionary<FirmwareNotification.DXMPrefix, List<Tuple<String, Int32>>> DefaultAbstractedRegisterInputOptions;
        /// <summary>
        /// Default output abstractions in the same shape; the DXMR50 types get "Output 1" with 2
        /// and "Output 2" with 4, and every other listed type an empty list.
        /// </summary>
        public Dictionary<FirmwareNotification.DXMPrefix, List<Tuple<String, Int32>>> DefaultAbstractedRegisterOutputOptions;
        /// <summary>
        /// Default number of storage abstractions per device type: 10 for the DXMR50 types and 0
        /// for all the others the constructor lists.
        /// </summary>
        public Dictionary<FirmwareNotification.DXMPrefix, int> DefaultAbstractedRegisterStorageCountOptions;
        /// <summary>
        /// Input abstractions for the current device, as (label, number) pairs in the same shape as
        /// the defaults.
        /// </summary>
        public List<Tuple<String, Int32>> CurrentAbstractedRegisterInputs;
        /// <summary>
        /// Output abstractions for the current device, in the same (label, number) shape.
        /// </summary>
        public List<Tuple<String, Int32>> CurrentAbstractedRegisterOutputs;
        /// <summary>
        /// Number of storage abstractions for the current device, the counterpart of
        /// DefaultAbstractedRegisterStorageCountOptions.
        /// </summary>
        public int CurrentAbstractedRegisterStorageCount;

        /// <summary>
        /// Raised with "LocalRegSet", "LocalRegisters" and "DisplayRegisterCollection" after
        /// SetupRegisters rebuilds the register set, so views bound to either dictionary name
        /// refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes the property name explicitly; unlike the nested DisplayRegister version there is
        /// no CallerMemberName default, so every caller passes the name.
        /// </summary>
        protected void OnPropertyChanged(String name)
        {
            // The null-conditional call does nothing when no handler has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Enums
        /// <summary>
        /// Result of InRange. None covers gaps between ranges, IDs outside all ranges, the even
        /// second half of a float unless partial floats are allowed, and virtual IDs unless those
        /// are allowed. Integer2 is the second integer set that some device types have above the
        /// floats.
        /// </summary>
        public enum RegisterGroup { None, IOLink, Integer, Float, Virtual, Integer2}
        #endregion

        /// <summary>
        /// Named virtual registers keyed by ID. The whole dictionary is replaced each time
        /// InitializeVirtualRegisters runs, so a reference to the old one goes stale after a device
        /// change. The virtual range starts above every local range of the same device type, so
        /// these keys never collide with LocalRegSet keys.
        /// </summary>
        public Dictionary<Int32, VirtualRegister> VirtualRegisters { get; private set; }

        /// <summary>
        /// Builds the virtual catalogue for the current device type: a fixed table of diagnostics
        /// at offsets from the first virtual register, then generated per-socket rule counters. It
        /// reads currentDeviceType, which is why ChangeRegisterFile stores the new type before
        /// calling it.
        /// </summary>
        private void InitializeVirtualRegisters()
        {
            // offset is one below the first virtual register: 10000 for most types and 22000 for
            // DXMR904K and DXMR1108K. Every key below is offset plus a fixed amount, so "Socket 0
            // connection attempts" is 20001 on a DXM700 and 32001 on a DXMR904K.
            int offset = FirstVirtualRegisterOptions[currentDeviceType.ToString()] - 1; ;
            // Entries that share a label at consecutive IDs, such as "Resync timer" at offset+11
            // and offset+12, are separate registers with the same text. The collection initializer
            // calls Add, so two equal keys would throw ArgumentException while building the
            // catalogue.
            VirtualRegisters = new Dictionary<int, VirtualRegister>
            {
                { offset + 1, new VirtualRegister(offset + 1, "GPS latitude direction") },
                { offset + 2, new VirtualRegister(offset + 2, "GPS latitude") },
                { offset + 3, new VirtualRegister(offset + 3, "GPS longitude direction") },
                { offset + 4, new VirtualRegister(offset + 4, "GPS longitude") },
                { offset + 11, new VirtualRegister(offset + 11, "Resync timer") },
                { offset + 12, new VirtualRegister(offset + 12, "Resync timer") },
                { offset + 13, new VirtualRegister(offset + 13, "Resync timer rollover") },
                { offset + 14, new VirtualRegister(offset + 14, "Resync timer rollover") },
                { offset + 15, new VirtualRegister(offset + 15, "Reboot cause") },
                { offset + 16, new VirtualRegister(offset + 16, "Reboot type") },
                { offset + 17, new VirtualRegister(offset + 17, "Watchdog reset count") },
                { offset + 18, new VirtualRegister(offset + 18, "Watchdog reset count") },
                { offset + 21, new VirtualRegister(offset + 21, "IO board battery voltage (mV)") },
                { offset + 22, new VirtualRegister(offset + 22, "Incoming supply mV") },
                { offset + 23, new VirtualRegister(offset + 23, "Cutoff feature  (0/1/2)") },
                { offset + 24, new VirtualRegister(offset + 24, "Charging Current mA") },
                { offset + 25, new VirtualRegister(offset + 25, "HTTP push SSL acquires") },
                { offset + 26, new VirtualRegister(offset + 26, "HTTP push SSL acquires") },
                { offset + 27, new VirtualRegister(offset + 27, "HTTP push SSL releases") },
                { offset + 28, new VirtualRegister(offset + 28, "HTTP push SSL releases") },
                { offset + 29, new VirtualRegister(offset + 29, "HTTP push SSL forced releases") },
                { offset + 30, new VirtualRegister(offset + 30, "HTTP push SSL forced releases") },
                { offset + 31, new VirtualRegister(offset + 31, "HTTP push attempts") },
                { offset + 32, new VirtualRegister(offset + 32, "HTTP push attempts") },
                { offset + 33, new VirtualRegister(offset + 33, "HTTP push successes") },
                { offset + 34, new VirtualRegister(offset + 34, "HTTP push successes") },
                { offset + 35, new VirtualRegister(offset + 35, "HTTP push failures") },
                { offset + 36, new VirtualRegister(offset + 36, "HTTP push failures") },
                { offset + 37, new VirtualRegister(offset + 37, "HTTP push last status") },
                { offset + 38, new VirtualRegister(offset + 38, "HTTP push last status") },
                { offset + 39, new VirtualRegister(offset + 39, "Cellular signal stength") },
                { offset + 40, new VirtualRegister(offset + 40, "Cellular signal stength") },
                { offset + 51, new VirtualRegister(offset + 51, "Reset source") },
                { offset + 52, new VirtualRegister(offset + 52, "Reset source") },
                { offset + 53, new VirtualRegister(offset + 53, "Reset count") },
                { offset + 54, new VirtualRegister(offset + 54, "Reset count") },
                { offset + 55, new VirtualRegister(offset + 55, "Alarms, SMTP, attempt count 1") },
                { offset + 56, new VirtualRegister(offset + 56, "Alarms, SMTP, attempt count 2") },
                { offset + 57, new VirtualRegister(offset + 57, "Alarms, SMTP, fail count 1") },
                { offset + 58, new VirtualRegister(offset + 58, "Alarms, SMTP, fail count 2") },
                { offset + 59, new VirtualRegister(offset + 59, "Alarms, SMS, attempt count 1") },
                { offset + 60, new VirtualRegister(offset + 60, "Alarms, SMS, attempt count 2") },
                { offset + 61, new VirtualRegister(offset + 61, "Alarms, SMS, fail count 1") },
                { offset + 62, new VirtualRegister(offset + 62, "Alarms, SMS, fail count 2") },
                { offset + 100, new VirtualRegister(offset + 100, "Number of readmaps in default") },
                { offset + 101, new VirtualRegister(offset + 101, "Number of readmap successes") },
                { offset + 102, new VirtualRegister(offset + 102, "Number of readmap timeouts") },
                { offset + 103, new VirtualRegister(offset + 103, "Number of readmap errors") },
                { offset + 104, new VirtualRegister(offset + 104, "Readmap success streak") },
                { offset + 105, new VirtualRegister(offset + 105, "Number of writemap successes") },
                { offset + 106, new VirtualRegister(offset + 106, "Number of writemap timeouts") },
                { offset + 107, new VirtualRegister(offset + 107, "Number of writemap errors") },
                { offset + 108, new VirtualRegister(offset + 108, "Writemap success streak") },
                { offset + 109, new VirtualRegister(offset + 109, "Number of passthru successes") },
                { offset + 110, new VirtualRegister(offset + 110, "Number of passthru timeouts") },
                { offset + 111, new VirtualRegister(offset + 111, "Number of passthru errors") },
                { offset + 112, new VirtualRegister(offset + 112, "Passthru success streak") },
                { offset + 113, new VirtualRegister(offset + 113, "Number of 43 buffer successes") },
                { offset + 114, new VirtualRegister(offset + 114, "Number of 43 buffer timeouts") },
                { offset + 115, new VirtualRegister(offset + 115, "Number of 43 buffer errors") },
                { offset + 116, new VirtualRegister(offset + 116, "43 buffer success streak") },
                { offset + 117, new VirtualRegister(offset + 117, "Cellular - EARFCN") },
                { offset + 118, new VirtualRegister(offset + 118, "Cellular - RSRP") },
                { offset + 119, new VirtualRegister(offset + 119, "Cellular - RSSI") },
                { offset + 120, new VirtualRegister(offset + 120, "Cellular - RSRQ") },
                { offset + 121, new VirtualRegister(offset + 121, "Cellular - DRX") },
                { offset + 122, new VirtualRegister(offset + 122, "Cellular - MM") },
                { offset + 123, new VirtualRegister(offset + 123, "Cellular - RRC") },
                { offset + 124, new VirtualRegister(offset + 124, "Cellular - SD") },
                { offset + 125, new VirtualRegister(offset + 125, "Cellular - ABND") },
                { offset + 126, new VirtualRegister(offset + 126, "Cellular - T1") },
                { offset + 127, new VirtualRegister(offset + 127, "Cellular - T2") },
                { offset + 128, new VirtualRegister(offset + 128, "Cellular - SINR") },
                { offset + 129, new VirtualRegister(offset + 129, "Cellular - TXPWR") },
                { offset + 130, new VirtualRegister(offset + 130, "Cellular - TAC") },
                { offset + 131, new VirtualRegister(offset + 131, "Cellular - RAC") },
                { offset + 132, new VirtualRegister(offset + 132, "Cellular - CID") },
                { offset + 1000, new VirtualRegister(offset + 1000, "Readmap success count") },
                { offset + 2000, new VirtualRegister(offset + 2000, "Writemap success count") },
                { offset + 3000, new VirtualRegister(offset + 3000, "Readmap timeout count") },
                { offset + 4000, new VirtualRegister(offset + 4000, "Writemap timeout count") },
                { offset + 5000, new VirtualRegister(offset + 5000, "Readmap error count") },
                { offset + 6000, new VirtualRegister(offset + 6000, "Writemap error count") },
                { offset + 7000, new VirtualRegister(offset + 7000, "Readmap success streak") },
                { offset + 8000, new VirtualRegister(offset + 8000, "Writemap success streak") },
                { offset + 9000, new VirtualRegister(offset + 9000, "Readmap is in default") },
                { offset + 10001, new VirtualRegister(offset + 10001, "Socket 0 connection attempts") },
                { offset + 10003, new VirtualRegister(offset + 10003, "Socket 0 connections") },
                { offset + 10005, new VirtualRegister(offset + 10005, "Socket 0 disconnections") },
                { offset + 10007, new VirtualRegister(offset + 10007, "Socket 0 transmits") },
                { offset + 10009, new VirtualRegister(offset + 10009, "Socket 0 receives") },
                { offset + 10011, new VirtualRegister(offset + 10011, "Socket 0 resolver attempts (reserved)") },
                { offset + 10013, new VirtualRegister(offset + 10013, "Socket 0 resolvers (reserved)") },
                { offset + 10014, new VirtualRegister(offset + 10014, "Reserved") },
                { offset + 10015, new VirtualRegister(offset + 10015, "Reserved") },
                { offset + 10016, new VirtualRegister(offset + 10016, "Reserved") },
                { offset + 10017, new VirtualRegister(offset + 10017, "Reserved") },
                { offset + 10018, new VirtualRegister(offset + 10018, "Reserved") },
                { offset + 10019, new VirtualRegister(offset + 10019, "Reserved") },
                { offset + 10020, new VirtualRegister(offset + 10020, "Reserved") },
                { offset + 11001, new VirtualRegister(offset + 11001, "Socket 1 connection attempts") },
                { offset + 11003, new VirtualRegister(offset + 11003, "Socket 1 connections") },
                { offset + 11005, new VirtualRegister(offset + 11005, "Socket 1 disconnections") },
                { offset + 11007, new VirtualRegister(offset + 11007, "Socket 1 transmits") },
                { offset + 11009, new VirtualRegister(offset + 11009, "Socket 1 receives") },
                { offset + 11011, new VirtualRegister(offset + 11011, "Socket 1 resolver attempts (reserved)") },
                { offset + 11013, new VirtualRegister(offset + 11013, "Socket 1 resolvers (reserved)") },
                { offset + 11014, new VirtualRegister(offset + 11014, "Reserved") },
                { offset + 11015, new VirtualRegister(offset + 11015, "Reserved") },
                { offset + 11016, new VirtualRegister(offset + 11016, "Reserved") },
                { offset + 11017, new VirtualRegister(offset + 11017, "Reserved") },
                { offset + 11018, new VirtualRegister(offset + 11018, "Reserved") },
                { offset + 11019, new VirtualRegister(offset + 11019, "Reserved") },
                { offset + 11020, new VirtualRegister(offset + 11020, "Reserved") },
                { offset + 12001, new VirtualRegister(offset + 12001, "Socket 2 connection attempts") },
                { offset + 12003, new VirtualRegister(offset + 12003, "Socket 2 connections") },
                { offset + 12005, new VirtualRegister(offset + 12005, "Socket 2 disconnections") },
                { offset + 12007, new VirtualRegister(offset + 12007, "Socket 2 transmits") },
                { offset + 12009, new VirtualRegister(offset + 12009, "Socket 2 receives") },
                { offset + 12011, new VirtualRegister(offset + 12011, "Socket 2 resolver attempts (reserved)") },
                { offset + 12013, new VirtualRegister(offset + 12013, "Socket 2 resolvers (reserved)") },
                { offset + 12014, new VirtualRegister(offset + 12014, "Reserved") },
                { offset + 12015, new VirtualRegister(offset + 12015, "Reserved") },
                { offset + 12016, new VirtualRegister(offset + 12016, "Reserved") },
                { offset + 12017, new VirtualRegister(offset + 12017, "Reserved") },
                { offset + 12018, new VirtualRegister(offset + 12018, "Reserved") },
                { offset + 12019, new VirtualRegister(offset + 12019, "Reserved") },
                { offset + 12020, new VirtualRegister(offset + 12020, "Reserved") },
                { offset + 13001, new VirtualRegister(offset + 13001, "Socket 3 connection attempts") },
                { offset + 13003, new VirtualRegister(offset + 13003, "Socket 3 connections") },
                { offset + 13005, new VirtualRegister(offset + 13005, "Socket 3 disconnections") },
                { offset + 13007, new VirtualRegister(offset + 13007, "Socket 3 transmits") },
                { offset + 13009, new VirtualRegister(offset + 13009, "Socket 3 receives") },
                { offset + 13011, new VirtualRegister(offset + 13011, "Socket 3 resolver attempts (reserved)") },
                { offset + 13013, new VirtualRegister(offset + 13013, "Socket 3 resolvers (reserved)") },
                { offset + 13014, new VirtualRegister(offset + 13014, "Reserved") },
                { offset + 13015, new VirtualRegister(offset + 13015, "Reserved") },
                { offset + 13016, new VirtualRegister(offset + 13016, "Reserved") },
                { offset + 13017, new VirtualRegister(offset + 13017, "Reserved") },
                { offset + 13018, new VirtualRegister(offset + 13018, "Reserved") },
                { offset + 13019, new VirtualRegister(offset + 13019, "Reserved") },
                { offset + 13020, new VirtualRegister(offset + 13020, "Reserved") },
                { offset + 14001, new VirtualRegister(offset + 14001, "Socket 4 connection attempts") },
                { offset + 14003, new VirtualRegister(offset + 14003, "Socket 4 connections") },
                { offset + 14005, new VirtualRegister(offset + 14005, "Socket 4 disconnections") },
                { offset + 14007, new VirtualRegister(offset + 14007, "Socket 4 transmits") },
                { offset + 14009, new VirtualRegister(offset + 14009, "Socket 4 receives") },
                { offset + 14011, new VirtualRegister(offset + 14011, "Socket 4 resolver attempts (reserved)") },
                { offset + 14013, new VirtualRegister(offset + 14013, "Socket 4 resolvers (reserved)") },
                { offset + 14014, new VirtualRegister(offset + 14014, "Reserved") },
                { offset + 14015, new VirtualRegister(offset + 14015, "Reserved") },
                { offset + 14016, new VirtualRegister(offset + 14016, "Reserved") },
                { offset + 14017, new VirtualRegister(offset + 14017, "Reserved") },
                { offset + 14018, new VirtualRegister(offset + 14018, "Reserved") },
                { offset + 14019, new VirtualRegister(offset + 14019, "Reserved") },
                { offset + 14020, new VirtualRegister(offset + 14020, "Reserved") }
            };
            // Highest socket number for the generated rule counters. The loop below includes it,
            // giving sockets 0 to 4, the same five sockets that have fixed blocks above.
            int maxRules = 4;
            // Each socket's rule entries start right after that socket's fixed block, which ends
            // at offset+10020+1000×socket, so the generated keys do not overlap the fixed ones.
            for (int socket = 0; socket <= maxRules; socket++)
            {
                // Rule number used only in the labels, restarted for each socket, so every socket
                // has Rule 0 to Rule 7.
                int i = 0;
                // x steps 21, 31, … 91: eight rules per socket, each in its own block of ten IDs.
                for (int x = 21; x <= 91; x = x + 10)
                {
                    // Example for a DXM700 (offset 10000), socket 1, first rule: baseValue is
                    // 10000+10000+1000 = 21000, so the rule gets 21021 transmits, 21023 receives,
                    // 21025 timeouts, 21027 broadcasts and 21029 reserved. The last rule uses x =
                    // 91 and ends at 21099.
                    int baseValue = offset + 10000 + (socket * 1000);
                    // Only odd offsets within each ten-ID block get entries; the even IDs between
                    // them are absent, so navigation over the sorted VirtualRegisters keys skips
                    // them. Add throws if a generated key already exists, so widening x or the
                    // socket count must stay clear of the fixed entries.
                    VirtualRegisters.Add(baseValue + x, new VirtualRegister(baseValue + x, string.Format("Socket {0} Rule {1} transmits", socket, i)));
                    VirtualRegisters.Add(baseValue + x + 2, new VirtualRegister(baseValue + x + 2, string.Format("Socket {0} Rule {1} receives", socket, i)));
                    VirtualRegisters.Add(baseValue + x + 4, new VirtualRegister(baseValue + x + 4, string.Format("Socket {0} Rule {1} timeouts", socket, i)));
                    VirtualRegisters.Add(baseValue + x + 6, new VirtualRegister(baseValue + x + 6, string.Format("Socket {0} Rule {1} broadcasts", socket, i)));
                    // The fifth slot of each rule block carries the label Reserved.
                    VirtualRegisters.Add(baseValue + x + 8, new VirtualRegister(baseValue + x + 8, "Reserved"));
                    // Advances the rule label; it is independent of x, which moves in tens.
                    i++;
                }
            }
        }

        /// <summary>
        /// XML names for the ordered display list: the lcd_params element, its reg child, and the
        /// num attribute that holds the comma-separated register IDs.
        /// </summary>
        protected static class DisplayRegisterElements
        {
            public static String RootElement { get { return "lcd_params"; } }
            public static String Value { get { return "reg"; } }
            public static String Attribute { get { return "num"; } }     
        }

        /// <summary>
        /// One position in the ordered display list. It stores a register ID, with 0 meaning empty,
        /// and resolves it through the static RegFile, so every slot of every RegisterFile
        /// validates and resolves against the last non-temporary instance constructed.
        /// </summary>
        public class DisplayRegister : INotifyPropertyChanged
        {
            /// <summary>
            /// Starts empty by assigning 0 through the LocalRegister setter. That setter calls
            /// RegFile.InRange before testing for zero, so RegFile must already be set when a slot
            /// is created; the RegisterFile constructor sets it before SetupRegisters creates the
            /// slots.
            /// </summary>
            public DisplayRegister(Int32 i)
            {
                DisplayOrder = i;
                LocalRegister = 0;
            }

            /// <summary>
            /// Raised for LocalRegister and CurrentRegisterPresenter whenever LocalRegister is
            /// assigned.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in the calling property's name, so the bare call in the
            /// LocalRegister setter reports "LocalRegister".
            /// </summary>
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            /// <summary>
            /// Stored register ID; 0 is the empty slot.
            /// </summary>
            private Int32 _LocalRegister = 0;

            /// <summary>
            /// 1-based position; SetupRegisters passes i + 1, so the slots are numbered 1 to 50.
            /// </summary>
            public Int32 DisplayOrder { get; private set; }
            /// <summary>
            /// Shared by all slots. Each RegisterFile constructed with isTemporaryInstance false
            /// sets it, so the slots of a temporary instance still validate against the file
            /// registered before it.
            /// </summary>
            public static RegisterFile? RegFile { get; internal set; }
            /// <summary>
            /// Register ID shown at this position.
            /// </summary>
            public Int32 LocalRegister
            {
                get
                {
                    return _LocalRegister;
                }
                set
                {
                    // Accepts integer, second-integer and odd float IDs, plus 0 to empty the slot.
                    // InRange runs without allowPartialFloats, so on a DXM100 an even ID such as
                    // 1002 is None and is ignored, as are IO-Link and virtual IDs; the slot then
                    // keeps its previous value and no error is raised.
                    if (RegFile.InRange(value) == RegisterFile.RegisterGroup.Float || RegFile.InRange(value) == RegisterFile.RegisterGroup.Integer || RegFile.InRange(value) == RegisterFile.RegisterGroup.Integer2 || value == 0)
                    {
                        _LocalRegister = value;
                    }
                    // Both notifications fire even when the value was rejected, so listeners
                    // re-read the unchanged ID and presenter.
                    OnPropertyChanged();
                    OnPropertyChanged("CurrentRegisterPresenter");
                }
            }
            /// <summary>
            /// Presenter for the stored ID, looked up live in RegFile.LocalRegSet each time, so a
            /// presenter replaced by a load is picked up without touching the slot.
            /// </summary>
            public LocalRegisterPresenter CurrentRegisterPresenter
            {
                get
                {
                    // Falls back to the shared NullRegister, never null, when the slot is empty or
                    // the ID has no presenter; 0 is never a LocalRegSet key because every range
                    // starts at 1 or above.
                    LocalRegisterPresenter ret = RegisterFile.NullRegister;
                    if (RegFile.LocalRegSet.ContainsKey(LocalRegister))
                    {
                        ret = RegFile.LocalRegSet[LocalRegister];
                    }
                    return ret;
                }
            }
        }

        #region Bool props (with event)
        //Used when a local file is opened i.e. default/empty file
        public bool LoadElementsFromNewSchema(LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm xmlSchema, IProgress<String>? prog = null)
        {
            //Are there registers at all?
            if (xmlSchema == null)
            {
                // A null configuration reports failure and leaves the current registers untouched;
                // nothing is cleared.
                return false;
            }
            // Clear resets every presenter in place, empties the display slots and EIP lists and
            // clears the virtual registers, so anything the file does not mention returns to
            // defaults. The layout is kept, so the device type must already be set before loading.
            Clear();
            // Replaces the sink even with null; AddElementsToSchema later reports through it.
            AddToAppWatcherAction = prog;
            // Only the first local_regs element is read; a missing element or a null Regs list
            // skips straight to the display list.
            if ((xmlSchema.Local_Regss.Count > 0) && (xmlSchema.Local_Regss[0].Regs != null))
            {
                AddToAppWatcherAction?.Report("Parsing registers");
                //Get the list
                foreach (LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Local_RegsElm.RegElm reg in xmlSchema.Local_Regss[0].Regs.Where(reg => reg.Num.HasValue && LocalRegSet.ContainsKey(Convert.ToInt32(reg.Num))))
                {
                    // The Where above passes only entries with a number whose ID already has a
                    // presenter, so entries for IDs outside the current layout, such as an even
                    // float half or a register of another device type, are dropped silently.
                    Int32 regID = Convert.ToInt32(reg.Num);
                    // The presenter is rebuilt rather than edited, and IsFloat comes from the
                    // entry it replaces. The kind is Reset if the ID is in the device's reset
                    // list, IOLink if it falls in the IO-Link range, and Normal otherwise. On
                    // devices without IO-Link bounds, the lifted comparison with null is false, so
                    // the kind falls to Normal.
                    LocalRegisterPresenter newReg = new LocalRegisterPresenter(regID,"", LocalRegSet[Convert.ToInt32(reg.Num)].IsFloat, ResetRegisterOptions[currentDeviceType.ToString()].Contains(regID) ? LocalRegisterPresenter.RegisterIs.Reset : ((regID >= FirstIOLinkRegisterOptions[currentDeviceType.ToString()]) && (regID <= LastIOLinkRegisterOptions[currentDeviceType.ToString()])) ? LocalRegisterPresenter.RegisterIs.IOLink : LocalRegisterPresenter.RegisterIs.Normal)
                    {
                        //Have to clear up so it doesn't cause a "Changed" event later
                        TagAttributePresent = false
                    };

                    // From here each attribute is applied only when present; an absent one leaves
                    // the value the new presenter was built with.
                    if (reg.Lcd != null)
                    {
                        newReg.LCDPerms = Convert.ToInt32(reg.Lcd);
                    }

                    if (reg.Logfiles != null)
                    {
                        newReg.LogFiles = reg.Logfiles ?? 0;
                    }

                    if (reg.MapEIP != null)
                    {
                        newReg.ProtocolConv = Convert.ToInt32(reg.MapEIP);
                    }

                    if (reg.Unsigned != null)
                    {
                        // The file carries an unsigned flag while the presenter stores Signed, so
                        // the value is inverted: a nonzero unsigned gives Signed false, and 0
                        // gives true.
                        newReg.Signed = (Convert.ToBoolean(reg.Unsigned)) ? false : true;
                    }

                    if (reg.Cloudio != null)
                    {
                        newReg.CloudIO = Convert.ToInt32(reg.Cloudio);
                    }

                    if (reg.Perms != null)
                    {
                        newReg.WebPerms = Convert.ToInt32(reg.Perms);
                    }

                    // Runs after both CloudIO and Perms are applied: a register exposed to cloud
                    // I/O with no web permissions is given read/write, whatever the file said
                    // about permissions.
                    if ((newReg.CloudIO == 1) && (newReg.WebPermsEnum == LocalRegister.Perms.None))
                    {
                        newReg.WebPermsEnum = LocalRegister.Perms.Read_Write;
                    }

                    if (reg.Default_ != null)
                    {
                        newReg.DefaultValue = reg.Default_ ?? 0;
                    }

                    if (reg.Timeout != null)
                    {
                        newReg.ServerTimeOut = reg.Timeout ?? 0;
                    }

                    if (reg.Scale_Type != null)
                    {
                        // Scale type, factor and offset are read independently here; the save path
                        // writes factor and offset only together with a non-default type.
                        newReg.ScaleType = reg.Scale_Type;
                    }

                    if (reg.Scale_Using != null)
                    {
                        newReg.ScaleValue = reg.Scale_Using ?? 0;
                    }

                    if (reg.Scale_Offset != null)
                    {
                        newReg.ScaleOffset = reg.Scale_Offset ?? 0;
                    }

                    if (reg.Units != null)
                    {
                        newReg.Units = reg.Units;
                    }

                    if (reg.Numtype != null)
                    {
                        newReg.NumType = reg.Numtype;
                    }

                    if (reg.Name != null)
                    {
                        newReg.Name = reg.Name;
                    }

                    if (reg.Tag != null)
                    {
                        // The tag is kept as given; an abstraction kind is derived from it only on
                        // device types for which CompatibilityCheck.UsesRegisterAbstraction is
                        // true and only when it contains "_DSID".
                        newReg.Tag = reg.Tag;
                        if (CompatibilityCheck.UsesRegisterAbstraction(currentDeviceType) && newReg.Tag.Contains("_DSID"))
                        {
                            // The text before the first "_DSID" picks the kind: "In_DSID2" gives
                            // Input, "Out_DSID1" Output, "Store_DSID3" Storage, and any other
                            // prefix, including the empty one from a tag that starts with "_DSID",
                            // gives None.
                            switch (newReg.Tag.Split("_DSID", StringSplitOptions.None)[0] ?? "")
                            {
                                case "In":
                                    newReg.AbstractionType = LocalRegisterPresenter.RegAbstractionType.Input;
                                    break;
                                case "Out":
                                    newReg.AbstractionType = LocalRegisterPresenter.RegAbstractionType.Output;
                                    break;
                                case "Store":
                                    newReg.AbstractionType = LocalRegisterPresenter.RegAbstractionType.Storage;
                                    break;
                                default:
                                    newReg.AbstractionType = LocalRegisterPresenter.RegAbstractionType.None;
                                    break;
                            }
                        }
                    }

                    // Set last so it reflects only whether the attribute exists: an empty tag
                    // string still counts as present, and a missing one leaves the flag false.
                    newReg.TagAttributePresent = (reg.Tag != null) ? true : false;

                    //This is just a fun way to count the leading 0s before the top bit (and there has to be 32 because uint)
                    if (reg.Grp != null)
                    {
                        // Decodes the stored group back to GroupDecimal. A value above 8 that is
                        // not a multiple of ten is read as a bitmask and gives its bit length: 12,
                        // binary 1100, gives 4.
                        if ((reg.Grp > 0x8) && ((reg.Grp % 0xa) > 0))
                        {
                            for (Int32 i = 31; i >= 0; i--)
                            {
                                // Scanning from bit 31 down, the first shift that leaves anything
                                // nonzero marks the highest set bit i, and the group is i + 1.
                                if ((reg.Grp >> i) > 0)
                                {
                                    newReg.GroupDecimal = Convert.ToUInt32(i + 1);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Values of the form d followed by zeros, with d 1, 2, 4 or 8, are
                            // what AddElementsToSchema writes: the hex text of 1 << (group−1) read
                            // as a decimal number. Each trailing zero stands for one hex digit
                            // worth 4, and the leading digit adds log2(d)+1. Example: 20 gives 4·1
                            // + (1+1) = 6, the inverse of saving 6 as 1<<5 = 0x20. Values up to 8
                            // also take this path, so 8 gives 4, and Math.Max keeps the result at
                            // least 1.
                            newReg.GroupDecimal = Math.Max(1, Convert.ToUInt32(4 * (reg.Grp.ToString().Length - 1)) + (UInt32)(Math.Log(Convert.ToDouble(reg.Grp.ToString().Substring(0, 1)), 2) + 1));
                        }
                    }

                    //This is just a fun way to count the leading 0s before the top bit (and there has to be 32 because uint)
                    if (reg.Igrp != null)
                    {
                        // Same decoding as the group attribute, applied to the IoT group.
                        if ((reg.Igrp > 0x8) && ((reg.Igrp % 0xa) > 0))
                        {
                            for (Int32 i = 31; i >= 0; i--)
                            {
                                if ((reg.Igrp >> i) > 0)
                                {
                                    newReg.IoTGroupDecimal = Convert.ToUInt32(i + 1);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Same digit-count decoding as the group; here the floor of 0 leaves
                            // the decoded unsigned value unchanged, where the group path keeps at
                            // least 1.
                            newReg.IoTGroupDecimal = Math.Max(0, Convert.ToUInt32(4 * (reg.Igrp.ToString().Length - 1)) + (UInt32)(Math.Log(Convert.ToDouble(reg.Igrp.ToString().Substring(0, 1)), 2) + 1));
                        }
                    }



                    if (reg.Iot != null)
                    {
                        // Each IoTValue member whose bits overlap the stored byte is OR-ed in, so
                        // a byte of 3 sets every member with bit 0 or bit 1 set; a member whose
                        // value is 0 can never match.
                        foreach (LocalRegister.IoTValue val in (LocalRegister.IoTValue[])Enum.GetValues(typeof(LocalRegister.IoTValue)))
                        {
                            if ((reg.Iot & Convert.ToByte(val)) > 0)
                            {
                                newReg.IoT |= val;
                            }
                        }
                    }

                    // The counter value is copied whenever present, but the register becomes a
                    // Counter only when it is above 0; 0 leaves the constant-or-counter choice at
                    // its default.
                    if (reg.Cntr != null)
                    {
                        newReg.Counter = (reg.Cntr == null) ? 0 : Convert.ToInt32(reg.Cntr);
                        if (reg.Cntr > 0)
                        {
                            newReg.ConstOrCounter = LocalRegister.ConstantOrCounter.Counter;
                        }
                    }

                    // The reset attribute is honoured only on registers built as Reset, that is
                    // IDs in the device's reset list: 846 to 850, or 12846 to 12850 on DXMR904K
                    // and DXMR1108K. Elsewhere it is ignored.
                    if (newReg.IsResetRegister)
                    {
                        if (reg.Reset != null)
                        {
                            newReg.Reset = reg.Reset ?? 0;
                            newReg.ResetOrConstOrCounter = LocalRegister.ResetOrCounterOrConstant.Reset;
                        }
                    }

                    // Replaces the presenter under the same ID. Display slots look IDs up live and
                    // see the new object, but handlers that FileChangedHandler attached went to
                    // the old object; the new one gets them only when that property is assigned
                    // again.
                    LocalRegSet[newReg.ID] = newReg;
                }
            }
            //Get the list of LCD registers
            if ((xmlSchema.Lcd_Paramss.Count > 0) && ((xmlSchema.Lcd_Paramss[0].Reg) != null))
            {
                AddToAppWatcherAction?.Report("Parsing ordered display registers");
                // The display list is comma-separated IDs with empty entries skipped, and
                // Convert.ToInt32 throws FormatException on a non-numeric entry. Take caps the
                // list at 50 entries before validation, so rejected IDs still use up places in
                // that cap.
                var listOfRegisters = xmlSchema.Lcd_Paramss[0].Reg.Num.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(reg => Convert.ToInt32(reg)).Take(MaxNumberOfLCDRegisters);
                // Next slot to fill; it advances only on accepted IDs, so slots fill from the
                // first without gaps.
                int i = 0;
                foreach (Int32 reg in listOfRegisters)
                {
                     // Repeats the DisplayRegister setter's test so that i moves only when the
                     // assignment will take effect. Example on a DXM100, "5,1002,1003": 5 goes to
                     // slot 1, 1002 is an even float half and is skipped, and 1003 goes to slot 2.
                     if (InRange(reg) == RegisterFile.RegisterGroup.Float  || InRange(reg) == RegisterFile.RegisterGroup.Integer || InRange(reg) == RegisterFile.RegisterGroup.Integer2)
                     {
                        // Indexes by position, so DisplayRegisterCollection must hold at least
                        // MaxNumberOfLCDRegisters slots, which SetupRegisters provides when it
                        // rebuilds them.
                        DisplayRegisterCollection[i].LocalRegister = reg;
                        i++;
                    }
                }
            }
            // True once parsing finishes, whether or not any register or display entry was found.
            return true;
        }

        //Used when a local file is opened i.e. default/empty file
        public bool LoadElementsFromOldSchema(LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm xmlSchema, IProgress<String>? prog = null)
        {
            //Are there registers at all?
            if (xmlSchema == null)
            {
                // As in LoadElementsFromNewSchema, a null configuration changes nothing and
                // returns false.
                return false;
            }
            // Clears register, display, EIP and virtual state before reading, leaving the layout
            // for the current device type as it is.
            Clear();
            AddToAppWatcherAction = prog;
            // Only the first local_regs element of the R2 configuration is read.
            if ((xmlSchema.Local_Regss.Count > 0) && (xmlSchema.Local_Regss[0].Regs != null))
            {
                AddToAppWatcherAction?.Report("Parsing registers");
                //Get the list
                foreach (LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm.Local_RegsElm.RegElm reg in xmlSchema.Local_Regss[0].Regs.Where(reg => reg.Num.HasValue && LocalRegSet.ContainsKey(Convert.ToInt32(reg.Num))))
                {
                    // Entries without a number, or with an ID that has no presenter in the current
                    // layout, were already dropped by the Where above.
                    Int32 regID = Convert.ToInt32(reg.Num);
                    // The presenter's kind and IsFloat are chosen exactly as in
                    // LoadElementsFromNewSchema, and TagAttributePresent starts false before the
                    // real value is set further down.
                    LocalRegisterPresenter newReg = new LocalRegisterPresenter(regID,"", LocalRegSet[Convert.ToInt32(reg.Num)].IsFloat, ResetRegisterOptions[currentDeviceType.ToString()].Contains(regID) ? LocalRegisterPresenter.RegisterIs.Reset : ((regID >= FirstIOLinkRegisterOptions[currentDeviceType.ToString()]) && (regID <= LastIOLinkRegisterOptions[currentDeviceType.ToString()])) ? LocalRegisterPresenter.RegisterIs.IOLink : LocalRegisterPresenter.RegisterIs.Normal)
                    {
                        //Have to clear up so it doesn't cause a "Changed" event later
                        TagAttributePresent = false
                    };

                    if (reg.Lcd != null)
                    {
                        newReg.LCDPerms = Convert.ToInt32(reg.Lcd);
                    }

                    if (reg.Logfiles != null)
                    {
                        newReg.LogFiles = reg.Logfiles ?? 0;
                    }

                    if (reg.MapEIP != null)
                    {
                        newReg.ProtocolConv = Convert.ToInt32(reg.MapEIP);
                    }

                    if (reg.Unsigned != null)
                    {
                        // Inverted as in the other loader: a nonzero unsigned flag gives Signed
                        // false.
                        newReg.Signed = (Convert.ToBoolean(reg.Unsigned)) ? false : true;
                    }

                    if (reg.Cloudio != null)
                    {
                        newReg.CloudIO = Convert.ToInt32(reg.Cloudio);
                    }

                    if (reg.Perms != null)
                    {
                        newReg.WebPerms = Convert.ToInt32(reg.Perms);
                    }

                    // Cloud I/O with no web permissions becomes read/write, as in the other
                    // loader; both attributes must be applied before this test.
                    if ((newReg.CloudIO == 1) && (newReg.WebPermsEnum == LocalRegister.Perms.None))
                    {
                        newReg.WebPermsEnum = LocalRegister.Perms.Read_Write;
                    }

                    if (reg.Default_ != null)
                    {
                        newReg.DefaultValue = reg.Default_ ?? 0;
                    }

                    if (reg.Timeout != null)
                    {
                        newReg.ServerTimeOut = reg.Timeout ?? 0;
                    }

                    if (reg.Scale_Type != null)
                    {
                        newReg.ScaleType = reg.Scale_Type;
                    }

                    if (reg.Scale_Using != null)
                    {
                        newReg.ScaleValue = reg.Scale_Using ?? 0;
                    }

                    if (reg.Scale_Offset != null)
                    {
                        newReg.ScaleOffset = reg.Scale_Offset ?? 0;
                    }

                    if (reg.Units != null)
                    {
                        newReg.Units = reg.Units;
                    }

                    if (reg.Numtype != null)
                    {
                        newReg.NumType = reg.Numtype;
                    }

                    if (reg.Name != null)
                    {
                        newReg.Name = reg.Name;
                    }

                    if (reg.Tag != null)
                    {
                        // The tag is stored as is; this loader derives no abstraction kind from a
                        // "_DSID" prefix, so AbstractionType keeps the presenter's initial value.
                        newReg.Tag = reg.Tag;
                    }

                    // Records only whether the attribute exists; an empty string counts as
                    // present.
                    newReg.TagAttributePresent = (reg.Tag != null) ? true : false;

                    //This is just a fun way to count the leading 0s before the top bit (and there has to be 32 because uint)
                    if (reg.Grp != null)
                    {
                        // Group decoding matches the other loader: bit length for values above 8
                        // not divisible by ten, otherwise the digit-count decoding of the saved
                        // hex form, so 10 gives 5.
                        if ((reg.Grp > 0x8) && ((reg.Grp % 0xa) > 0))
                        {
                            for (Int32 i = 31; i >= 0; i--)
                            {
                                if ((reg.Grp >> i) > 0)
                                {
                                    newReg.GroupDecimal = Convert.ToUInt32(i + 1);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            newReg.GroupDecimal = Math.Max(1, Convert.ToUInt32(4 * (reg.Grp.ToString().Length - 1)) + (UInt32)(Math.Log(Convert.ToDouble(reg.Grp.ToString().Substring(0, 1)), 2) + 1));
                        }
                    }

                    //This is just a fun way to count the leading 0s before the top bit (and there has to be 32 because uint)
                    if (reg.Igrp != null)
                    {
                        // IoT group, decoded the same way as the group.
                        if ((reg.Igrp > 0x8) && ((reg.Igrp % 0xa) > 0))
                        {
                            for (Int32 i = 31; i >= 0; i--)
                            {
                                if ((reg.Igrp >> i) > 0)
                                {
                                    newReg.IoTGroupDecimal = Convert.ToUInt32(i + 1);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            newReg.IoTGroupDecimal = Math.Max(0, Convert.ToUInt32(4 * (reg.Igrp.ToString().Length - 1)) + (UInt32)(Math.Log(Convert.ToDouble(reg.Igrp.ToString().Substring(0, 1)), 2) + 1));
                        }
                    }

                    if (reg.Iot != null)
                    {
                        // OR-s in every IoTValue member that shares a bit with the stored byte.
                        foreach (LocalRegister.IoTValue val in (LocalRegister.IoTValue[])Enum.GetValues(typeof(LocalRegister.IoTValue)))
                        {
                            if ((reg.Iot & Convert.ToByte(val)) > 0)
                            {
                                newReg.IoT |= val;
                            }
                        }
                    }

                    // Counter copied when present; the register switches to Counter only for a
                    // value above 0.
                    if (reg.Cntr != null)
                    {
                        newReg.Counter = (reg.Cntr == null) ? 0 : Convert.ToInt32(reg.Cntr);
                        if (reg.Cntr > 0)
                        {
                            newReg.ConstOrCounter = LocalRegister.ConstantOrCounter.Counter;
                        }
                    }

                    // Reset value kept only for registers built as Reset.
                    if (newReg.IsResetRegister)
                    {
                        if (reg.Reset != null)
                        {
                            newReg.Reset = reg.Reset ?? 0;
                            newReg.ResetOrConstOrCounter = LocalRegister.ResetOrCounterOrConstant.Reset;
                        }
                    }

                    // Replaces the presenter under the same ID; display slots pick it up through
                    // their live lookup.
                    LocalRegSet[newReg.ID] = newReg;
                }
            }
            //Get the list of LCD registers
            if ((xmlSchema.Lcd_Paramss.Count > 0) && ((xmlSchema.Lcd_Paramss[0].Reg) != null))
            {
                AddToAppWatcherAction?.Report("Parsing ordered display registers");
                // Comma-separated IDs, capped at 50 entries before validation.
                var listOfRegisters = xmlSchema.Lcd_Paramss[0].Reg.Num.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(reg => Convert.ToInt32(reg)).Take(MaxNumberOfLCDRegisters);
                int i = 0;
                foreach (Int32 reg in listOfRegisters)
                {

                    // Same acceptance test as the DisplayRegister setter, so the slot index
                    // advances only on accepted IDs.
                    if (InRange(reg) == RegisterFile.RegisterGroup.Float || InRange(reg) == RegisterFile.RegisterGroup.Integer || InRange(reg) == RegisterFile.RegisterGroup.Integer2)
                    {
                        DisplayRegisterCollection[i].LocalRegister = reg;
                        i++;
                    }
                }
            }
            // Returns true once parsing finishes, even if the file held no registers.
            return true;
        }

        //Used when a local file is saved (3 saving methods)
        public bool AddElementsToSchema(LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm xmlSchema, ExternalCommsFile.CloudPushMethod pushMethod = ExternalCommsFile.CloudPushMethod.HTTP)
        {
            // Replaces the first local_regs element with an empty one, or adds one, so registers
            // already present in xmlSchema are dropped and only this set is written.
            if (xmlSchema.Local_Regss.Count == 0)
            {
                xmlSchema.Local_Regss.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Local_RegsElm());
            }
            else
            {
                xmlSchema.Local_Regss[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Local_RegsElm();
            }

            // Reports through the sink left by the constructor or the last load.
            AddToAppWatcherAction?.Report("Add registers");
            // Candidates are registers in use, reset registers with a nonzero reset value, and
            // counters; && binds tighter than ||, so the reset test is one term. Ordering by ID
            // writes the registers in ascending order.
            var inUseRegs = LocalRegSet.Values.Where(reg => (((LocalRegister)reg).InUse || reg.IsResetRegister && reg.Reset != 0 || reg.IsCounter)).OrderBy(reg => reg.ID).ToList();
            // Baseline for every comparison below: an attribute equal to the default register's
            // value is left out of the file.
            LocalRegister defaultReg = LocalRegister.DefaultRegister;
            foreach (LocalRegisterPresenter reg in inUseRegs)
            {
                LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Local_RegsElm.RegElm newReg = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Local_RegsElm.RegElm();

                // An element is written only if at least one attribute differs from the defaults;
                // the number alone does not count, so an in-use register with all default settings
                // produces no element.
                bool keepRegister = false;
                if (reg.CloudIO != 0)
                {
                    keepRegister = true;
                    newReg.Cloudio = Convert.ToByte(reg.CloudIO);
                }

                // Both halves compare with 0.0, so any nonzero default value is written whether or
                // not the register is a float.
                if ((reg.IsFloat && reg.DefaultValue != 0.0) || (!reg.IsFloat && reg.DefaultValue != 0.0))
                {
                    keepRegister = true;
                    newReg.Default_ = reg.DefaultValue;
                }
                if (reg.LCDPerms != defaultReg.LCDPerms)
                {
                    keepRegister = true;
                    newReg.Lcd = Convert.ToByte(reg.LCDPerms);
                }
                if (reg.LogFiles != defaultReg.LogFiles)
                {
                    keepRegister = true;
                    newReg.Logfiles = reg.LogFiles;
                }
                // ProtocolConv is held as an int and compared with the numeric value of the
                // default register's enum.
                if (reg.ProtocolConv != (int)defaultReg.ProtocolConvEnum)
                {
                    keepRegister = true;
                    newReg.MapEIP = Convert.ToByte(reg.ProtocolConv);
                }
                // The number is always set but does not by itself keep the element.
                // Convert.ToUInt16 throws OverflowException above 65535; the layouts here stop at
                // 20000.
                newReg.Num = Convert.ToUInt16(reg.ID);

                // Scale type, offset and factor are written only when the type differs from the
                // default, and offset and factor only when nonzero. With a default type, nonzero
                // offset and factor are not written at all.
                if (reg.ScaleType != defaultReg.ScaleType)
                {
                    keepRegister = true;
                    if ((reg.IsFloat && reg.ScaleOffset != 0.0) || (!reg.IsFloat && reg.ScaleOffset != 0.0))
                    {
                        newReg.Scale_Offset = reg.ScaleOffset;
                    }
                    newReg.Scale_Type = reg.ScaleType;

                    if ((reg.IsFloat && reg.ScaleValue != 0.0) || (!reg.IsFloat && reg.ScaleValue != 0.0))
                    {
                        newReg.Scale_Using = reg.ScaleValue;
                    }
                }
                if (reg.ServerTimeOut != defaultReg.ServerTimeOut)
                {
                    keepRegister = true;
                    newReg.Timeout = reg.ServerTimeOut;
                }
                // Signedness is written only for non-float registers, as an unsigned flag of 1
                // when Signed is false.
                if (!reg.IsFloat && reg.Signed != defaultReg.Signed)
                {
                    keepRegister = true;
                    newReg.Unsigned = Convert.ToByte(!reg.Signed);
                }
                if (reg.WebPerms != defaultReg.WebPerms)
                {
                    keepRegister = true;
                    newReg.Perms = Convert.ToByte(reg.WebPerms);
                }
                // Units of "None" are treated like empty and left out.
                if (!String.IsNullOrWhiteSpace(reg.Units) && reg.Units != defaultReg.Units && reg.Units != "None")
                {
                    keepRegister = true;
                    newReg.Units = reg.Units;
                }
                if (!String.IsNullOrWhiteSpace(reg.NumType) && reg.NumType != defaultReg.NumType)
                {
                    keepRegister = true;
                    newReg.Numtype = reg.NumType;
                }
                if (!String.IsNullOrWhiteSpace(reg.Name) && reg.Name != defaultReg.Name)
                {
                    keepRegister = true;
                    newReg.Name = reg.Name;
                }
                if (!String.IsNullOrWhiteSpace(reg.Tag) && reg.Tag != defaultReg.Tag)
                {
                    keepRegister = true;
                    newReg.Tag = reg.Tag;
                }
                // GroupDecimal g is written as 1 << (g−1) in hex text read back as a decimal
                // number: g = 5 gives 1<<4 = 0x10, stored as 10, which the loaders decode back to
                // 5. Values 1 to 32 survive the round trip; g = 0 is clamped to a shift of 0 and
                // saved as 1, the same as g = 1.
                if (reg.GroupDecimal != defaultReg.GroupDecimal)
                {
                    keepRegister = true;
                    newReg.Grp = Convert.ToUInt32((1 << Math.Max(0, (Int32)(Math.Min(Int32.MaxValue, reg.GroupDecimal) - 1))).ToString("X"));//Wonk?
                }
                // Any register pushed over MQTT is kept, but its IoT group is written only when
                // above 0, using the same hex-as-decimal encoding as the group.
                if (reg.PushMQTT)
                {
                    keepRegister = true;
                    if (reg.IoTGroupDecimal > 0)
                    {
                        newReg.Igrp = Convert.ToUInt32((1 << Math.Max(0, (Int32)(Math.Min(Int32.MaxValue, reg.IoTGroupDecimal) - 1))).ToString("X"));//Wonk?
                    }
                }

                // For Sparkplug B the publish-on-change flag is OR-ed into the presenter itself
                // before the comparison, so it stays set in memory after saving, and the Iot
                // attribute is written unless the default flags equal the result.
                if (pushMethod == ExternalCommsFile.CloudPushMethod.MQTT_SparkplugB)
                {
                    reg.IoT |= LocalRegister.IoTValue.PublishOnChange;
                }

                if (reg.IoT != defaultReg.IoT)
                {
                    keepRegister = true;
                    newReg.Iot = Convert.ToByte(reg.IoT);
                }
                // A counter takes precedence: the reset value is written only for reset registers
                // that are not counters and are set to reset.
                if (reg.IsCounter)
                {
                    keepRegister = true;
                    newReg.Cntr = Convert.ToByte(reg.Counter);
                }
                else if (reg.IsResetRegister && reg.IsReset)
                {
                    keepRegister = true;
                    newReg.Reset = reg.Reset;
                }

                // Elements for registers whose attributes all match the defaults are discarded
                // here.
                if (keepRegister)
                {
                    xmlSchema.Local_Regss[0].Regs.Add(newReg);
                }
            }
            AddToAppWatcherAction?.Report("Add ordered display registers");
            // Only slots holding a register whose LCD permission is not None are saved.
            // Distinct keeps the first slot that holds a given register, and the list is capped at
            // MaxNumberOfLCDRegisters. If nothing qualifies, any existing lcd_params element in
            // xmlSchema is left as it is.
            var orderedRegisterCollection = DisplayRegisterCollection.Where(x => (x.LocalRegister > 0) && (x.CurrentRegisterPresenter.LCDPermsEnum != LocalRegister.Perms.None)).Select(x => x.LocalRegister).Distinct().Take(MaxNumberOfLCDRegisters).ToList();
           if (orderedRegisterCollection.Count > 0)
            {
                // Uses a fresh first lcd_params element so the old list is replaced rather than
                // extended.
                if (xmlSchema.Lcd_Paramss.Count == 0)
                {
                    xmlSchema.Lcd_Paramss.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Lcd_ParamsElm());
                }
                else
                {
                    xmlSchema.Lcd_Paramss[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Lcd_ParamsElm();
                }
                // Builds the num attribute, for example "5,1003,12".
                StringBuilder sb = new StringBuilder();
                foreach (int reg in orderedRegisterCollection)
                {
                    // Invariant formatting keeps the IDs independent of the user's culture.
                    sb.Append(reg.ToString(CultureInfo.InvariantCulture.NumberFormat));
                    // Compares values, not positions; Distinct above makes the values unique, so
                    // only the final ID is written without a trailing comma.
                    if (reg != orderedRegisterCollection.Last())
                    {
                        sb.Append(",");
                    }
                }
                xmlSchema.Lcd_Paramss[0].Reg = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Lcd_ParamsElm.RegElm() { Num = sb.ToString() };
            }
            // Returns true in every case; a set without qualifying registers leaves an empty
            // local_regs element.
            return true;
        }
        #endregion

        #region Static/same for all DXMs

        /// <summary>
        /// Lowest ID of any range, with missing IO-Link or second-integer bounds counted as
        /// int.MaxValue so they never win. DXM100: min(1, 1001, 10001) = 1.
        /// ForceRegisterIDIntoValidRange falls back to it for IDs below every range.
        /// </summary>
        public int FirstOverallRegister { get { return System.Math.Min(FirstIOLinkRegister == null ? int.MaxValue : (int)FirstIOLinkRegister, System.Math.Min(FirstIntRegister, System.Math.Min(FirstFloatRegister, System.Math.Min(SecondIntRegSetFirst == null ? int.MaxValue : (int)SecondIntRegSetFirst, FirstVirtualRegister)))); } }

        /// <summary>
        /// Each range property looks up currentDeviceType.ToString() in its table, so each table
        /// needs a key for every device type in use or the getter throws KeyNotFoundException. Null
        /// here means the device has no IO-Link range.
        /// </summary>
        public int? FirstIOLinkRegister { get { return FirstIOLinkRegisterOptions[currentDeviceType.ToString()]; } }
        /// <summary>
        /// First integer ID: 1, or 12001 on DXMR904K and DXMR1108K.
        /// </summary>
        public int FirstIntRegister { get { return FirstIntRegisterOptions[currentDeviceType.ToString()]; } }
        /// <summary>
        /// First float ID: 1001, or 13001 on DXMR904K and DXMR1108K.
        /// </summary>
        public int FirstFloatRegister { get { return FirstFloatRegisterOptions[currentDeviceType.ToString()]; } }

        public Int32 IOLinkRegisterStep { get { return IOLinkRegisterStepOptions[currentDeviceType.ToString()]; } }
        public Int32 IntegerRegisterStep { get { return IntegerRegisterStepOptions[currentDeviceType.ToString()]; } }
        /// <summary>
        /// 2 for every type except Unknown, since a float spans two IDs.
        /// </summary>
        public Int32 FloatRegisterStep { get { return FloatRegisterStepOptions[currentDeviceType.ToString()]; } }

        /// <summary>
        /// Last IO-Link ID: 12000 where the range exists, otherwise null.
        /// </summary>
        public int? LastIOLinkRegister { get { return LastIOLinkRegisterOptions[currentDeviceType.ToString()]; } }
        /// <summary>
        /// Upper bounds are inclusive: SetupRegisters loops while i &lt; last + step, so the last
        /// ID itself gets a presenter.
        /// </summary>
        public int LastIntRegister { get { return LastIntRegisterOptions[currentDeviceType.ToString()]; } }
        /// <summary>
        /// Last float ID, the first half of the top float: 1899 on DXM100, DXM100A1 and DXM150,
        /// 16999 on DXMR904K and DXMR1108K, and 4999 on the other listed types except Unknown.
        /// </summary>
        public int LastFloatRegister { get { return LastFloatRegisterOptions[currentDeviceType.ToString()]; } }

        /// <summary>
        /// Null on Unknown, DXM100, DXM100A1 and DXM150; 17001 on DXMR904K and DXMR1108K and 5001
        /// on the rest.
        /// </summary>
        public int? SecondIntRegSetFirst { get { return SecondIntRegSetFirstOptions[currentDeviceType.ToString()]; } }
        public int? SecondIntRegSetLast { get { return SecondIntRegSetLastOptions[currentDeviceType.ToString()]; } }

        /// <summary>
        /// Inclusive bounds of the virtual range used by InRange and ForceRegisterIDIntoValidRange
        /// when virtual IDs are allowed.
        /// </summary>
        public int FirstVirtualRegister { get { return FirstVirtualRegisterOptions[currentDeviceType.ToString()]; } }
        /// <summary>
        /// 30001 on most types and 42001 on DXMR904K and DXMR1108K; for Unknown the range is the
        /// single ID 10001.
        /// </summary>
        public int LastVirtualRegister { get { return LastVirtualRegisterOptions[currentDeviceType.ToString()]; } }
        public Int32 VirtualRegisterStep { get { return VirtualRegisterStepOptions[currentDeviceType.ToString()]; } }

        /// <summary>
        /// Fixed count of EIP outputs, the same for every device type.
        /// </summary>
        public Int32 NumberEIPOutputs { get { return 228; } }
        public Int32 NumberEIPInputs { get { return 228; } }

        #endregion

        #region Static LocalRegisterPresenters

        /// <summary>
        /// Presenters keyed by register ID for the current layout. Only SetupRegisters adds keys
        /// and RemoveUnneededRegisters removes them; the loaders only replace values under existing
        /// keys.
        /// </summary>
        public Dictionary<Int32, LocalRegisterPresenter> LocalRegSet { get; }

        /// <summary>
        /// Shared ID-0 presenter returned where a slot or lookup has no register, so callers get an
        /// object rather than null.
        /// </summary>
        public static LocalRegisterPresenter NullRegister { get; }

        /// <summary>
        /// Created per instance; a non-temporary instance also publishes both collections to static
        /// LocalRegisterPresenter fields. Clear with no argument empties them.
        /// </summary>
        public ObservableCollection<LocalRegisterPresenter> EIPOutputs { get; }

        public ObservableCollection<LocalRegisterPresenter> EIPInputs { get; }

        #endregion

        #region Static string consts
        /// <summary>
        /// Name of the registers root element in the configuration.
        /// </summary>
        protected static String RegistersRoot => "local_regs";
        #endregion

        #region Constructor
        /// <summary>
        /// Builds NullRegister once for all instances.
        /// </summary>
        static RegisterFile()
        {
            NullRegister = new LocalRegisterPresenter(0, "", false, LocalRegisterPresenter.RegisterIs.Normal); 
        }

        /// <summary>
        /// Order matters here: the collections must exist before InitializeVirtualRegisters and
        /// SetupRegisters use them, the static RegFile must point at a file before SetupRegisters
        /// creates display slots, and DisplayRegisterCollection must exist before
        /// RemoveUnneededRegisters clears it. currentDeviceType is still Unknown, so the first
        /// layout is the Unknown one.
        /// </summary>
        public RegisterFile(IProgress<String> updateAction = null, bool isTemporaryInstance = false)
        {
            LocalRegSet = new Dictionary<Int32, LocalRegisterPresenter>();
            EIPOutputs = new ObservableCollection<LocalRegisterPresenter>();
            EIPInputs = new ObservableCollection<LocalRegisterPresenter>();

            // With Unknown, the virtual catalogue starts at 10001.
            InitializeVirtualRegisters();

            fileChangedHandler = null;

            // A temporary instance leaves the shared static pointers alone, so slots and
            // presenters keep referring to the last non-temporary file, and this instance's own
            // slots validate against that file.
            if (!isTemporaryInstance)
            {
                RegisterFile.DisplayRegister.RegFile = this;
                LocalRegisterPresenter.EIPInputs = EIPInputs;
                LocalRegisterPresenter.EIPOutputs = EIPOutputs;
            }

            DisplayRegisterCollection = new List<DisplayRegister>();

            AddToAppWatcherAction = updateAction;

            // For Unknown the reset list is empty and the ranges give just two presenters, integer
            // 1 and float 1001, plus 50 empty display slots; ChangeRegisterFile later switches to
            // a real layout.
            SetupRegisters(ResetRegisterOptions[currentDeviceType.ToString()]);
            // Starts empty.
            AbstractedRegisters = new System.Collections.ObjectModel.ObservableCollection<DataStore>();
            // Keys are enum values, as the field declaration requires; only the DXMR50 types list
            // inputs.
            DefaultAbstractedRegisterInputOptions = new System.Collections.Generic.Dictionary<FirmwareNotification.DXMPrefix, System.Collections.Generic.List<System.Tuple<String, Int32>>>
            {
                { FirmwareNotification.DXMPrefix.Unknown, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM100, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM100A1, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM150, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM700, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1200, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1200B2, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1200X2, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1000, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1500, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.R70ER, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXMR50, new System.Collections.Generic.List<System.Tuple<String, Int32>>() { new Tuple<String, Int32>("Input 1", 5), new Tuple<String, Int32>("Input 2", 6)  } },
                { FirmwareNotification.DXMPrefix.DXMR50_1M, new System.Collections.Generic.List<System.Tuple<String, Int32>>() { new Tuple<String, Int32>("Input 1", 5), new Tuple<String, Int32>("Input 2", 6)  } },
                { FirmwareNotification.DXMPrefix.DXMR50_2M, new System.Collections.Generic.List<System.Tuple<String, Int32>>() { new Tuple<String, Int32>("Input 1", 5), new Tuple<String, Int32>("Input 2", 6)  } },
                { FirmwareNotification.DXMPrefix.DXMR904K, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXMR904M, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXMR90x, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXMR1108K, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } }
            };
            // Only the DXMR50 types list outputs: "Output 1" at 2 and "Output 2" at 4.
            DefaultAbstractedRegisterOutputOptions = new System.Collections.Generic.Dictionary<FirmwareNotification.DXMPrefix, System.Collections.Generic.List<System.Tuple<String, Int32>>>
            {
                { FirmwareNotification.DXMPrefix.Unknown, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM100, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM100A1, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM150, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM700, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1200, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1200B2, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1200X2, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1000, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXM1500, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.R70ER, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXMR50, new System.Collections.Generic.List<System.Tuple<String, Int32>>() { new Tuple<String, Int32>("Output 1", 2), new Tuple<String, Int32>("Output 2", 4)  } },
                { FirmwareNotification.DXMPrefix.DXMR50_1M, new System.Collections.Generic.List<System.Tuple<String, Int32>>() { new Tuple<String, Int32>("Output 1", 2), new Tuple<String, Int32>("Output 2", 4)  } },
                { FirmwareNotification.DXMPrefix.DXMR50_2M, new System.Collections.Generic.List<System.Tuple<String, Int32>>() { new Tuple<String, Int32>("Output 1", 2), new Tuple<String, Int32>("Output 2", 4)  } },
                { FirmwareNotification.DXMPrefix.DXMR904K, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXMR904M, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXMR90x, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } },
                { FirmwareNotification.DXMPrefix.DXMR1108K, new System.Collections.Generic.List<System.Tuple<String, Int32>>() {  } }
            };
            // 10 storage abstractions for the DXMR50 types, 0 for every other listed type.
            DefaultAbstractedRegisterStorageCountOptions = new System.Collections.Generic.Dictionary<FirmwareNotification.DXMPrefix, int>
            {
                { FirmwareNotification.DXMPrefix.Unknown, 0 },
                { FirmwareNotification.DXMPrefix.DXM100, 0 },
                { FirmwareNotification.DXMPrefix.DXM100A1, 0 },
                { FirmwareNotification.DXMPrefix.DXM150, 0 },
                { FirmwareNotification.DXMPrefix.DXM700, 0 },
                { FirmwareNotification.DXMPrefix.DXM1200, 0 },
                { FirmwareNotification.DXMPrefix.DXM1200B2, 0 },
                { FirmwareNotification.DXMPrefix.DXM1200X2, 0 },
                { FirmwareNotification.DXMPrefix.DXM1000, 0 },
                { FirmwareNotification.DXMPrefix.DXM1500, 0 },
                { FirmwareNotification.DXMPrefix.R70ER, 0 },
                { FirmwareNotification.DXMPrefix.DXMR50, 10 },
                { FirmwareNotification.DXMPrefix.DXMR50_1M, 10 },
                { FirmwareNotification.DXMPrefix.DXMR50_2M, 10 },
                { FirmwareNotification.DXMPrefix.DXMR904K, 0 },
                { FirmwareNotification.DXMPrefix.DXMR904M, 0 },
                { FirmwareNotification.DXMPrefix.DXMR90x, 0 },
                { FirmwareNotification.DXMPrefix.DXMR1108K, 0 }
            };

        }

        #endregion

        #region New platform and master steps

        /// <summary>
        /// Switches the layout to a new device type. The type is stored first because every range
        /// lookup, the virtual offset and the reset list read it; the virtual catalogue is then
        /// rebuilt from scratch and the local registers rebuilt by SetupRegisters with the new
        /// IO-Link bus count.
        /// </summary>
        internal void ChangeRegisterFile(FirmwareNotification.DXMPrefix newDeviceType, bool keepInUseRegs, List<Tuple<string, int>>? inputAbstractions = null, List<Tuple<string, int>>? outputAbstractions = null, int? storageAbstractionCount = null)
        { 
            currentDeviceType = newDeviceType;

            InitializeVirtualRegisters();

            // With keepInUseRegs true, in-use presenters whose IDs exist in the new layout survive
            // and the display slots are kept; with false, every presenter and slot is rebuilt.
            SetupRegisters(ResetRegisterOptions[currentDeviceType.ToString()], keepInUseRegs, CompatibilityCheck.IOLinkBusCount(newDeviceType));
        }

        /// <summary>
        /// Fills LocalRegSet with a presenter for every ID in the current ranges that has none yet,
        /// so presenters kept by RemoveUnneededRegisters keep their settings and the kind they were
        /// built with, even if the new type would classify the ID differently.
        /// </summary>
        private void SetupRegisters(int[] ResetRegs, bool keepInUseRegs = false, ushort ioLinkBusCount = 0)
        {
            RemoveUnneededRegisters(keepInUseRegs);

            // Only DXMR904K and DXMR1108K have both IO-Link bounds in the tables, covering IDs 1
            // to 12000.
            if (FirstIOLinkRegister != null)
            {
                if (LastIOLinkRegister != null)
                {
                    // The condition i < last + step includes the last ID itself.
                    for (Int32 i = (int)FirstIOLinkRegister; i < (int)LastIOLinkRegister + IOLinkRegisterStep; i += IOLinkRegisterStep)
                    {
                        if (!LocalRegSet.ContainsKey(i))
                        {
                            // Registers up to 1000 per IO-Link bus, plus the base thousand, and
                            // everything from 10001 up are IOLink; the rest are Normal. Example:
                            // with 4 buses, 1..5000 and 10001..12000 are IOLink and 5001..10000
                            // are Normal. With the default of 0 buses, only 1..1000 are IOLink.
                            // The load path marks every ID in the IO-Link range IOLink.
                            Boolean onBoard = (i <= (1000 * (ioLinkBusCount + 1))) || (i >= 10001);
                            LocalRegSet.Add(i, new LocalRegisterPresenter(i, "", false, onBoard? LocalRegisterPresenter.RegisterIs.IOLink : LocalRegisterPresenter.RegisterIs.Normal));
                        }
                    }
                }
            }
            // Integer block: 1–900 on most types and 12001–12900 on DXMR904K and DXMR1108K. IDs in
            // the reset list, such as 846–850, are built as Reset.
            for (Int32 i = FirstIntRegister; i < LastIntRegister + IntegerRegisterStep; i += IntegerRegisterStep)
            {
                if (!LocalRegSet.ContainsKey(i))
                {
                    if ((ResetRegs != null) && ResetRegs.Contains(i))
                    {
                        LocalRegSet.Add(i, new LocalRegisterPresenter(i, "", false, LocalRegisterPresenter.RegisterIs.Reset));
                    }
                    else
                    {
                        LocalRegSet.Add(i, new LocalRegisterPresenter(i, "", false, LocalRegisterPresenter.RegisterIs.Normal));
                    }
                }
            }
            // Float block at odd IDs only, built with IsFloat true: DXM100 1001–1899, DXM700
            // 1001–4999, DXMR904K 13001–16999.
            for (Int32 i = FirstFloatRegister; i < LastFloatRegister + FloatRegisterStep; i += FloatRegisterStep)
            {
                if (!LocalRegSet.ContainsKey(i))
                {
                    if ((ResetRegs != null) && ResetRegs.Contains(i))
                    {
                        LocalRegSet.Add(i, new LocalRegisterPresenter(i, "", true, LocalRegisterPresenter.RegisterIs.Reset));
                    }
                    else
                    {
                        LocalRegSet.Add(i, new LocalRegisterPresenter(i, "", true, LocalRegisterPresenter.RegisterIs.Normal));
                    }
                }
            }
            // Second integer set, built only when both bounds exist: 5001–8000 on most types and
            // 17001–20000 on DXMR904K and DXMR1108K.
            if (SecondIntRegSetFirst != null)
            {
                if (SecondIntRegSetLast != null)
                {
                    for (Int32 i = (int)SecondIntRegSetFirst; i < (int)SecondIntRegSetLast + IntegerRegisterStep; i += IntegerRegisterStep)
                    {
                        if (!LocalRegSet.ContainsKey(i))
                        {
                            if ((ResetRegs != null) && ResetRegs.Contains(i))
                            {
                                LocalRegSet.Add(i, new LocalRegisterPresenter(i, "", false, LocalRegisterPresenter.RegisterIs.Reset));
                            }
                            else
                            {
                                LocalRegSet.Add(i, new LocalRegisterPresenter(i, "", false, LocalRegisterPresenter.RegisterIs.Normal));
                            }
                        }
                    }
                }
            }
            // Fresh slots are added only when RemoveUnneededRegisters cleared them; with
            // keepInUseRegs the existing slots remain and none are added.
            if (!keepInUseRegs)
            {
                for (Int32 i = 0; i < MaxNumberOfLCDRegisters; i++)
                {
                    DisplayRegisterCollection.Add(new DisplayRegister(i + 1));
                }
            }
            // Both dictionary names are raised because LocalRegisters returns the same dictionary
            // as LocalRegSet.
            OnPropertyChanged("LocalRegSet");
            OnPropertyChanged("LocalRegisters");
            OnPropertyChanged("DisplayRegisterCollection");
        }

        /// <summary>
        /// Works out every ID the current layout allows, then drops presenters outside it. It runs
        /// after currentDeviceType has changed, so usefulRegs describes the new device, and before
        /// the new ranges are filled.
        /// </summary>
        private void RemoveUnneededRegisters(bool keepInUseRegs)
        {
            List<Int32> usefulRegs = new List<Int32>();

            if (FirstIOLinkRegister != null)
            {
                if (LastIOLinkRegister != null)
                {
                    // Enumerable.Range takes a start and a count, so 1 + last − first makes the
                    // range inclusive: 1 to 12000 gives 12000 IDs.
                    usefulRegs.AddRange(Enumerable.Range(Convert.ToInt32(FirstIOLinkRegister), 1 + (int)LastIOLinkRegister - (int)FirstIOLinkRegister));
                }
            }
            usefulRegs.AddRange(Enumerable.Range(FirstIntRegister, 1 + (LastIntRegister - FirstIntRegister)));
            // Only odd float IDs are useful, matching the step-2 presenters SetupRegisters
            // creates.
            usefulRegs.AddRange(Enumerable.Range(FirstFloatRegister, 1 + (LastFloatRegister - FirstFloatRegister)).Where(x => (x % 2) == 1).ToList()); //Get every other floating point
            if (SecondIntRegSetFirst != null)
            {
                if (SecondIntRegSetLast != null)
                {
                    usefulRegs.AddRange(Enumerable.Range(Convert.ToInt32(SecondIntRegSetFirst), 1 + (int)SecondIntRegSetLast - (int)SecondIntRegSetFirst));
                }
            }

            // Iterates a copy of the keys so entries can be removed inside the loop.
            foreach (Int32 key in LocalRegSet.Keys.ToList())
{
                // With keepInUseRegs false every presenter goes. With true, one survives only if
                // it is in use and its ID is in the new layout: moving from DXM700 to DXM100, an
                // in-use float 2001 is removed because DXM100 floats end at 1899.
                if (!keepInUseRegs || (!usefulRegs.Contains(key) || !LocalRegSet[key].InUse))
                {
                    LocalRegSet.Remove(key);
                }
            }
            // Display slots are cleared together with the presenters and recreated by
            // SetupRegisters.
            if (!keepInUseRegs)
            {
                DisplayRegisterCollection.Clear();
            }
        }


        #endregion


        #region List<T>s + ObservableCollection<T>

        /// <summary>
        /// True when any slot holds a register whose LCD permission is not None, the same filter
        /// AddElementsToSchema applies to the saved list; the firmware members use it to require
        /// 2.0 for display ordering.
        /// </summary>
        public Boolean DisplayRegistersInUse
        {
            get
            {
                return DisplayRegisterCollection.Where(x => (x.LocalRegister > 0) && (x.CurrentRegisterPresenter.LCDPermsEnum != LocalRegister.Perms.None)).Count() > 0;
            }
        }

        /// <summary>
        /// Ordered display slots; the property is get-only, and the setup methods clear and refill
        /// its contents.
        /// </summary>
        public List<DisplayRegister> DisplayRegisterCollection { get; }

        /// <summary>
        /// Number of display slots created and the cap applied when loading and saving the display
        /// list.
        /// </summary>
        public Int32 MaxNumberOfLCDRegisters
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// Same dictionary as LocalRegSet under a second name.
        /// </summary>
        public Dictionary<Int32, LocalRegisterPresenter> LocalRegisters
        {
            get
            {
                return LocalRegSet;
            }
        }

        /// <summary>
        /// Collection of DataStore objects for abstracted registers, created empty in the
        /// constructor.
        /// </summary>
        public ObservableCollection<DataStore> AbstractedRegisters { get; }

        /// <summary>
        /// Setting moves the subscription: the previous handler is detached from every current
        /// presenter and the new one attached, so assigning the same handler twice does not
        /// subscribe it twice, and null detaches it. Presenters added later by SetupRegisters or
        /// replaced by a load are not covered until it is assigned again.
        /// </summary>
        public EventHandler FileChangedHandler
        {
            set
            {
                foreach (LocalRegisterPresenter reg in LocalRegSet.Values)
                {
                    // Handlers are reached through each presenter's IFileChanged interface.
                    if (fileChangedHandler != null)
                    {
                        ((IFileChanged)reg).FileChanged -= fileChangedHandler;
                    }
                    if (value != null)
                    {
                        ((IFileChanged)reg).FileChanged += value;
                    }
                }
                fileChangedHandler = value;
            }
            get
            {
                return fileChangedHandler;
            }
        }

        #endregion

        #region Min Firmware
        /// <summary>
        /// Among registers that need more than 1.0.0, the highest version is taken. The 2.0.0
        /// floor for display ordering applies only when no register raised the version above 1.0.0.
        /// </summary>
        public Version MinFirmwareVersion
        {
            get
            {
                Version defaultVersion = new Version("1.0.0");
                Version minFirmwareVersion;
                // Registers whose own minimum is above 1.0.0.
                var exceptionalRegs = LocalRegSet.Values.Where(x => x.MinFirmwareVersion > defaultVersion);
                if (exceptionalRegs.ToList().Count == 0)
                {
                    minFirmwareVersion = defaultVersion;
                }
                else
                {
                    List<LocalRegisterPresenter> listr = exceptionalRegs.ToList();
                    // Ascending sort, so the last entry holds the highest required version.
                    listr.Sort(delegate (LocalRegisterPresenter x, LocalRegisterPresenter y) { return x.MinFirmwareVersion.CompareTo(y.MinFirmwareVersion); });

                    minFirmwareVersion = listr.LastOrDefault().MinFirmwareVersion;

                }
                // Version's equality operator compares values, so this matches when no register
                // raised the requirement.
                if ((minFirmwareVersion == defaultVersion) && (DisplayRegistersInUse))
                {
                    minFirmwareVersion = new Version("2.0.0");
                }

                return minFirmwareVersion;
            }
        }


        /// <summary>
        /// Takes the reason from the register that sets the firmware requirement; with none above
        /// 1.0.0 it reads the first presenter, and after setup LocalRegSet always holds at least
        /// the integer and float presenters. Display ordering then turns any reason other than
        /// Attribute into Value.
        /// </summary>
        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                Version defaultVersion = new Version("1.0.0");
                FirmwareNotification.Reason concern;
                var exceptionalRegs = LocalRegSet.Values.Where(x => x.MinFirmwareVersion > defaultVersion);
                if (exceptionalRegs.ToList().Count == 0)
                {
                    concern = LocalRegSet.Values.FirstOrDefault().SourceOfConcern;
                }
                else
                {
                    List<LocalRegisterPresenter> listr = exceptionalRegs.ToList();

                    listr.Sort(delegate (LocalRegisterPresenter x, LocalRegisterPresenter y) { return x.MinFirmwareVersion.CompareTo(y.MinFirmwareVersion); });

                    concern = listr.LastOrDefault().SourceOfConcern;
                }
                if ((concern != FirmwareNotification.Reason.Attribute) && (DisplayRegistersInUse))
                {
                    concern = FirmwareNotification.Reason.Value;
                }
                return concern;
            }
        }

        /// <summary>
        /// Explanation text from the same register MinFirmwareVersion picks, or from the first
        /// presenter when none needs more than 1.0.0. The display-ordering note is appended to the
        /// list that presenter returned whenever display ordering is in use, whichever register
        /// decided the version.
        /// </summary>
        public List<string> Verbiage
        {
            get
            {
                Version defaultVersion = new Version("1.0.0");
                List<string> verbiage;
                var exceptionalRegs = LocalRegSet.Values.Where(x => x.MinFirmwareVersion > defaultVersion);
                if (exceptionalRegs.ToList().Count == 0)
                {
                    verbiage = LocalRegSet.Values.FirstOrDefault().Verbiage;
                }
                else
                {
                    List<LocalRegisterPresenter> listr = exceptionalRegs.ToList();

                    listr.Sort(delegate (LocalRegisterPresenter x, LocalRegisterPresenter y) { return x.MinFirmwareVersion.CompareTo(y.MinFirmwareVersion); });

                    verbiage = listr.LastOrDefault().Verbiage;
                }
                if (DisplayRegistersInUse)
                {
                    verbiage.Add("Display ordering only supported on 2.0 or higher");
                }
                
                return verbiage;
            }
        }


        /// <summary>
        /// Device types that can take the current register set: every DXMPrefix value, narrowed to
        /// a fixed list once any in-use register has an ID above 1899. That list leaves out DXM100,
        /// DXM100A1, DXM150 and the three DXMR50 types; an in-use float at 2001, for example,
        /// removes DXM100, whose floats end at 1899.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> ret = new List<FirmwareNotification.DXMPrefix>();

                // Start by adding all product types.
                ret.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));

                // Any registers that require hardware restriction (anything > 1899 now) and on R1Ms limits the registers
                var hwRegs = LocalRegisters.Values.ToList().Where(x => (x.InUse) && (x.ID > 1899)).Select(x => x.ID);
                if ((hwRegs != null) && (hwRegs.Count() > 0))
                {
                    ret.Clear();
                    ret.Add(FirmwareNotification.DXMPrefix.DXM700);
                    ret.Add(FirmwareNotification.DXMPrefix.DXM1000);
                    ret.Add(FirmwareNotification.DXMPrefix.DXM1200);
                    ret.Add(FirmwareNotification.DXMPrefix.DXM1200B2);
                    ret.Add(FirmwareNotification.DXMPrefix.DXM1200X2);
                    ret.Add(FirmwareNotification.DXMPrefix.DXM1500);
                    ret.Add(FirmwareNotification.DXMPrefix.R70ER);
                    ret.Add(FirmwareNotification.DXMPrefix.DXMR904K);
                    ret.Add(FirmwareNotification.DXMPrefix.DXMR904M);
                    ret.Add(FirmwareNotification.DXMPrefix.DXMR90x);
                    ret.Add(FirmwareNotification.DXMPrefix.DXMR1108K);
                    ret.Add(FirmwareNotification.DXMPrefix.Unknown);
                }

                return ret;
            }
        }

        #endregion

        #region Register operation functions

        /// <summary>
        /// Clamps an ID into the range whose start it has reached, testing ranges from the highest
        /// start down; an ID in a gap is clamped down to the top of the range below. On a DXM700
        /// without virtual IDs: 9000 gives 8000, 4500 gives 4501, 950 gives 900, and 0 or a
        /// negative ID gives FirstOverallRegister, 1.
        /// </summary>
        public Int32 ForceRegisterIDIntoValidRange(Int32 regID, bool allowFloatRegisters = true, bool allowVirtualRegisters = false)
        {
            // Virtual IDs are considered only when allowed; otherwise a large ID falls to the
            // second integer set or the floats and is clamped there.
            if (allowVirtualRegisters && (regID >= FirstVirtualRegister))
            {
                regID = Math.Min(regID, LastVirtualRegister);
            }
            else if ((SecondIntRegSetFirst != null) && (SecondIntRegSetLast != null) && (regID >= SecondIntRegSetFirst))
            {
                regID = Math.Min(regID, (int)SecondIntRegSetLast);
            }
            else if (allowFloatRegisters && (regID >= FirstFloatRegister))
            {
                // An even ID is the second half of a float, so it is moved up to the next odd ID
                // before clamping.
                if ((regID % FloatRegisterStep) != 1)
                {
                    regID++;
                }
                regID = Math.Min(regID, LastFloatRegister);
            }
            else if (regID >= FirstIntRegister)
            {
                // With floats not allowed, a float ID reaches this branch and is clamped to the
                // last integer, 900 on most types.
                regID = Math.Min(regID, LastIntRegister);
                regID = Math.Max(regID, FirstIntRegister);
            }
            else if ((FirstIOLinkRegister != null) && (LastIOLinkRegister != null) && (regID >= FirstIOLinkRegister))
            {
                // On DXMR904K and DXMR1108K, IDs 1 to 12000 lie below the integer block and stay
                // in the IO-Link range.
                regID = Math.Min(regID, (int)LastIOLinkRegister);
            }
            else
            {
                // Reached for IDs below every range, including 0 and negatives.
                regID = FirstOverallRegister;
            }
            return regID;
        }

        /// <summary>
        /// Counts how many of numberOfRegs consecutive registers exist from startRegID, walking the
        /// sorted local IDs and, when allowed, continuing into the virtual list from its first
        /// entry. A request above 1000 returns 1000 without looking at the start, an unknown start
        /// returns 0, and a virtual start with virtual IDs not allowed also counts 0.
        /// </summary>
        public Int32 GetValidLocalRegisterCount(Int32 startRegID, Int32 numberOfRegs, bool allowVirtualRegisters = false)
        {
            Int32 ret = 0;

            if (numberOfRegs > 1000)  //Don't allow more registers than in the unit
            {
                return 1000;
            }

            List<Int32> registerList = LocalRegSet.Keys.ToList();
            registerList.Sort();

            List<Int32> virtRegisterList = VirtualRegisters.Keys.ToList();
            virtRegisterList.Sort();

            // IndexOf gives -1 when the ID is absent; a start can appear in at most one list
            // because the virtual range lies above the local ranges.
            Int32 regListIdx = registerList.IndexOf(startRegID);
            Int32 virtRegListIdx = virtRegisterList.IndexOf(startRegID);

            if ((regListIdx == -1) && (virtRegListIdx == -1))
            {
                return 0;  //unknown index
            }

            for (Int32 idx = 0; idx < numberOfRegs; idx++)
            {
                // Counts while a local register exists at position start + idx. On a DXM100, start
                // 1895 with 5 requested: 1895, 1897 and 1899 count, and without virtual IDs the
                // loop stops at 3; with them it continues at 10001 and 10002 to reach 5.
                if ((regListIdx > -1) && (registerList.Skip(idx + regListIdx).Count() > 0))
                {
                    // Resets the virtual position so that, once the locals run out, counting
                    // begins at the first virtual register.
                    virtRegListIdx = 0;

                    ret++;
                }
                else if (allowVirtualRegisters && (virtRegisterList.Skip(virtRegListIdx).Count() > 0))
                {
                    // Advances through virtual IDs, either after the locals or from a virtual
                    // start.
                    virtRegListIdx++;

                    ret++;
                }
                else
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds the ID reached by counting totalRegs registers from regID, with regID as the
        /// first, through sorted local IDs and then, if allowed, virtual IDs. Returns true when
        /// regID and newID fall in the same RegisterGroup; a span that crosses from integers into
        /// floats returns false but still sets newID.
        /// </summary>
        public bool RegisterAddition(Int32 regID, Int32 totalRegs, out Int32 newID, bool allowVirtualRegisters = false)
        {
            //Default to 1 (first reg) if out of range, this may get overridden later.
            newID = 1;

            if (totalRegs > 1000)  //Don't allow more registers than in the unit
            {
                // Rejects spans above 1000 before any lookup.
                throw new ArgumentOutOfRangeException("Delta over 1000 is not supported");
            }

            //Get the list of local registers
            List<Int32> registerList = LocalRegSet.Keys.ToList();
            registerList.Sort();

            List<Int32> virtRegisterList = VirtualRegisters.Keys.ToList();
            virtRegisterList.Sort();

            // The start must be a local ID, or a virtual one when allowed; anything else throws
            // ArgumentOutOfRangeException.
            if (!registerList.Contains(regID))
            {
                if (allowVirtualRegisters)
                {
                    if (!virtRegisterList.Contains(regID))
                    {
                        throw new ArgumentOutOfRangeException(String.Format("{0} unknown register ID", regID));
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException(String.Format("{0} unknown register ID", regID));
                }
            }
            if (registerList.Contains(regID))
            {
                Int32 regListIdx = registerList.IndexOf(regID);

                // Enough locals remain from regID on, so skipping totalRegs − 1 more lands on the
                // end. DXM100, 899 with 4: 899, 900, 1001, 1003, so newID is 1003, and since 899
                // is Integer and 1003 Float the result is false.
                if (registerList.Skip(regListIdx).Count() >= totalRegs)
                {
                    var itemsAfterCurrentRegAndDelta = registerList.Skip(regListIdx).Skip(totalRegs - 1);

                    if (itemsAfterCurrentRegAndDelta.Count() > 0)
                    {
                        newID = itemsAfterCurrentRegAndDelta.First();
                    }
                    else
                    {
                        newID = registerList.Last();
                    }
                }
                else if (allowVirtualRegisters)
                {
                    // Spill into virtual IDs: subtract regID itself and the locals after it, then
                    // index the virtual list. DXM100, 1897 with 5: 5 − 1 − 2 = 2, giving the third
                    // virtual ID, 10003 (1897, 1899, 10001, 10002, 10003). First throws
                    // InvalidOperationException if the count runs past the last virtual ID.
                    totalRegs--;
                    totalRegs -= registerList.Skip(regListIdx).Count();

                    newID = virtRegisterList.Skip(totalRegs).First();
                }
                else
                {
                    // Without virtual IDs the end is clamped to the highest local ID.
                    newID = registerList.Last();
                }
            }
            else if (allowVirtualRegisters && virtRegisterList.Contains(regID))
            {
                // Virtual start: the same counting inside the virtual list, clamped to its last
                // entry.
                Int32 virtRegListIdx = virtRegisterList.IndexOf(regID);

                if (virtRegisterList.Skip(virtRegListIdx).Count() >= totalRegs)
                {
                    newID = virtRegisterList.Skip(virtRegListIdx + totalRegs - 1).First();
                }
                else
                {
                    newID = virtRegisterList.Last();
                }
            }
            // Compares the groups of start and end; virtual IDs count as Virtual only when
            // allowVirtualRegisters is set, otherwise as None.
            return (InRange(regID, false, allowVirtualRegisters) == InRange(newID, false, allowVirtualRegisters));
        }

        /// <summary>
        /// Moves back totalRegs registers from regID through sorted local IDs, or from a virtual
        /// start back through virtual and then local IDs, clamping at the first local ID. Unlike
        /// RegisterAddition, regID itself is not counted: on a DXM100, 1001 with 2 gives 899 (1001
        /// → 900 → 899), while addition from 899 with 2 gives 900. Returns whether start and end
        /// share a RegisterGroup.
        /// </summary>
        public bool RegisterSubtraction(Int32 regID, Int32 totalRegs, out Int32 newID, bool allowVirtualRegisters = false)
        {
            newID = 1;

            if (totalRegs > 1000)  //Don't allow more registers than in the unit
            {
                throw new ArgumentOutOfRangeException("Delta over 1000 is not supported");
            }

            //Get the list of local registers
            List<Int32> registerList = LocalRegSet.Keys.ToList();
            registerList.Sort();

            List<Int32> virtRegisterList = VirtualRegisters.Keys.ToList();
            virtRegisterList.Sort();

            if (!registerList.Contains(regID))
            {
                if (allowVirtualRegisters)
                {
                    if (!virtRegisterList.Contains(regID))
                    {
                        throw new ArgumentOutOfRangeException(String.Format("{0} unkown register ID", regID));
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException(String.Format("{0} unkown register ID", regID));
                }
            }
            if (registerList.Contains(regID))
            {
                // Because of the + 1, regListIdx is the number of locals up to and including
                // regID.
                Int32 regListIdx = registerList.IndexOf(regID) + 1;  //+1 to round off

                if (registerList.Take(regListIdx).Count() >= totalRegs)
                {
                    // Reversed, the prefix starts at regID, so skipping totalRegs steps back that
                    // many. When exactly totalRegs locals are in the prefix, the skip leaves
                    // nothing and the first local is used: DXM100, 3 with 3 gives 1.
                    var itemsBeforeCurrentRegAndDelta = registerList.Take(regListIdx).Reverse().Skip(totalRegs);

                    if (itemsBeforeCurrentRegAndDelta.Count() > 0)
                    {
                        newID = itemsBeforeCurrentRegAndDelta.First();
                    }
                    else
                    {
                        newID = registerList.First();
                    }
                }
                else
                {
                    // Fewer locals than the step: clamp to the lowest local ID.
                    newID = registerList.First();
                }
            }
            else if (allowVirtualRegisters && virtRegisterList.Contains(regID))
            {
                // Here the index is the count of virtual IDs before regID, without the + 1.
                Int32 virtRegListIdx = virtRegisterList.IndexOf(regID);

                if (virtRegisterList.Take(virtRegListIdx).Count() >= totalRegs)
                {
                    // Enough virtual IDs below: the reversed prefix starts one below regID, so
                    // skipping totalRegs − 1 lands totalRegs back. With virtual IDs 10001 to
                    // 10004, 10004 with 2 gives 10002.
                    newID = virtRegisterList.Take(virtRegListIdx).Reverse().Skip(totalRegs - 1).First();
                }
                else if (totalRegs - 1 < registerList.Count())
                {
                    // Crossing into the locals: one step reaches the highest local and each
                    // virtual ID below regID uses another. DXM100, 10002 with 3: 3 − 1 − 1 = 1, so
                    // the result is the second-highest local, 1897 (10002 → 10001 → 1899 → 1897).
                    totalRegs--;
                    totalRegs -= virtRegisterList.Take(virtRegListIdx).Count();

                    newID = registerList.AsEnumerable().Reverse().Skip(totalRegs).First();
                }
                else
                {
                    // A step longer than the local list clamps to the lowest local ID.
                    newID = registerList.First();
                }
            }
            return (InRange(regID, false, allowVirtualRegisters) == InRange(newID, false, allowVirtualRegisters));
        }

        /// <summary>
        /// Classifies an ID by testing IO-Link, integer, float, second integer and virtual in that
        /// order and returning the first match. The float window reaches one past the last float to
        /// take in its second half: on a DXM100, 1900 is Float only with allowPartialFloats and
        /// None otherwise, while 1901 matches nothing.
        /// </summary>
        public RegisterGroup InRange(Int32 value, bool allowPartialFloats = false, bool allowVirtualRegisters = false)
        {
            RegisterGroup ret = RegisterGroup.None;

            if ((FirstIOLinkRegister != null) && (LastIOLinkRegister != null) && ((value >= FirstIOLinkRegister) && (value <= LastIOLinkRegister)))
            {
                ret = RegisterGroup.IOLink;
            }
            else if ((value >= FirstIntRegister) && (value <= LastIntRegister))
            {
                ret = RegisterGroup.Integer;
            }
            else if ((value >= FirstFloatRegister) && (value <= (LastFloatRegister + 1))) //+1 because partial floats
            {
                if (allowPartialFloats && ((value >= FirstFloatRegister) && (value <= (LastFloatRegister + 1))))  //allow all floats
                {
                    // With partial floats allowed, odd and even IDs in the window are both Float.
                    ret = RegisterGroup.Float;
                }
                else if ((value >= FirstFloatRegister) && (value <= (LastFloatRegister + 1)) && ((value % 2) == 1))
                {
                    // Without that flag only odd IDs, the first half of each float, count as
                    // Float; even ones stay None.
                    ret = RegisterGroup.Float;
                }
            }
            else if ((SecondIntRegSetFirst != null) && (SecondIntRegSetLast != null) && ((value >= SecondIntRegSetFirst) && (value <= SecondIntRegSetLast)))
            {
                ret = RegisterGroup.Integer2;
            }
            else if (allowVirtualRegisters && ((value >= FirstVirtualRegister) && (value <= LastVirtualRegister)))
            {
                // Virtual IDs are reported only when asked for; otherwise they stay None.
                ret = RegisterGroup.Virtual;
            }
            return ret;
        }

        /// <summary>
        /// True for the odd first half of a float within the widened window: on a DXM100, 1003 is
        /// true, 1004 false and 1901 false.
        /// </summary>
        public Boolean IsExactFloatReg(Int32 reg)
        {
            Boolean ret = false;
            if ((reg >= FirstFloatRegister) && (reg <= LastFloatRegister + 1) && ((reg % FloatRegisterStep) == 1))//+1 because partial floats
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Maps either half of a float to its first ID: 1004 gives 1003, 1003 stays, and on a
        /// DXM100 1900 gives 1899. Anything outside the float window gives 0.
        /// </summary>
        public Int32 EnsureFloat(Int32 reg)
        {
            Int32 ret = 0;
            if ((reg >= FirstFloatRegister) && (reg <= LastFloatRegister + 1))//+1 because partial floats
            {
                if ((reg % FloatRegisterStep) == 0)
                {
                    ret = reg - 1;
                }
                else
                {
                    ret = reg;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reports whether an ID is in a non-volatile block for the current type. DXM700, DXM1000,
        /// the three DXM1200 types, DXM100, R70ER, DXMR904M, DXMR90x and Unknown use 851–900 and
        /// 7001–8000, the top thousand of the 5001–8000 set. DXMR904K and DXMR1108K use the same
        /// blocks shifted by 12000. Every other type, including DXM100A1, DXM150, DXM1500 and the
        /// DXMR50 types, uses only 851–900.
        /// </summary>
        public Boolean IsNonVolatile(Int32 id)
        {
            return (currentDeviceType == FirmwareNotification.DXMPrefix.DXM700 ||
                currentDeviceType == FirmwareNotification.DXMPrefix.DXM1000 ||
                currentDeviceType == FirmwareNotification.DXMPrefix.DXM1200 ||
                currentDeviceType == FirmwareNotification.DXMPrefix.DXM1200B2 || 
                currentDeviceType == FirmwareNotification.DXMPrefix.DXM1200X2 ||
                currentDeviceType == FirmwareNotification.DXMPrefix.DXM100 ||
                currentDeviceType == FirmwareNotification.DXMPrefix.R70ER ||
                currentDeviceType == FirmwareNotification.DXMPrefix.DXMR904M ||
                currentDeviceType == FirmwareNotification.DXMPrefix.DXMR90x ||
                currentDeviceType == FirmwareNotification.DXMPrefix.Unknown) ? ((id >= 851) && (id <= 900) || ((id >= 7001) && (id <= 8000))) :
                (currentDeviceType == FirmwareNotification.DXMPrefix.DXMR904K ||
                currentDeviceType == FirmwareNotification.DXMPrefix.DXMR1108K ) ? ((id >= 12851) && (id <= 12900) || ((id >= 19001) && (id <= 20000))) : ((id >= 851) && (id <= 900)); 
        }

        /// <summary>
        /// False only for 5001–7000, or 17001–19000 on DXMR904K and DXMR1108K, the lower two
        /// thousand IDs of the second integer set. On a DXM700, 6000 gives false and 7500 true.
        /// </summary>
        public Boolean SupportsValueTypeOptions(Int32 id)
        {
                return (currentDeviceType == FirmwareNotification.DXMPrefix.DXMR904K ||
                currentDeviceType == FirmwareNotification.DXMPrefix.DXMR1108K ) ? ((id < 17001) || (id > 19000)) : ((id < 5001) || (id > 7000));
        }
        #endregion

        #region Clear
        /// <summary>
        /// With the default -1 everything is reset in place: EIP lists emptied, each presenter
        /// cleared, each display slot set to 0 and each virtual register cleared. Any other value
        /// clears just that presenter, does nothing for an unknown ID, and leaves display slots
        /// pointing at it unchanged.
        /// </summary>
        public void Clear(Int32 regId = -1)
        {
            if (regId == -1)
            {
                EIPInputs.Clear();
                EIPOutputs.Clear();
                foreach (LocalRegisterPresenter local in LocalRegSet.Values)
                {
                    // Presenters are cleared rather than replaced, so the layout stays and the
                    // same objects remain in LocalRegSet.
                    local.Clear();
                }

                foreach (DisplayRegister reg in DisplayRegisterCollection)
                {
                    // Goes through the setter, which accepts 0 and raises both notifications for
                    // each slot.
                    reg.LocalRegister = 0;
                }

                foreach (VirtualRegister vreg in VirtualRegisters.Values)
                {
                    vreg.Clear();
                }
            }
            else
            {
                if (LocalRegSet.Keys.Contains(regId))
                {
                    LocalRegSet[regId].Clear();
                }
            }
        }
        #endregion

    }
}
