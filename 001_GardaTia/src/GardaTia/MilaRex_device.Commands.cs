using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace GardaTia
{
    public partial class MilaRex_device
    {
        MilaRexComm _comm;
        string _ident;

        public MilaRex_device(string ident)
        {
            _ident = ident;
        }
        
        public MilaRexComm comm
        {
            get
            {
                _comm = Profile.getComm(_ident);

                if (_comm == null)
                {
                    _comm = new MilaRexComm();
                    _comm.uninitialized = true;
                }

                return _comm;
            }
            set
            {
                _comm = value;
            }
        }

        private bool SPECTRUMPRO
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO);
            }
        }

        private bool AUGUSTA
        {
            get
            {
                if (comm == null)
                    return false;

                bool augusta = (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA);

                if (!augusta)
                {
                    if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB)
                    {
                        augusta = (comm.isKB && comm._isQCKB == 1);

                        if (augusta)
                            comm.calcNextNGA = true;
                    }
                }

                return augusta;
            }
        }

        private bool AUGUSTA_KB
        {
            get
            {
                if (comm == null)
                    return false;
                //-- Version 309 and above
                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB) && comm.isKB;
            }
        }

        private bool VP3300
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300);
            }
        }

        private bool NEO2
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && !comm.l100PassthroughEnabled("") && !comm.l80PassthroughEnabled(""));
            }
        }

        private bool VP8800
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP8800);
            }
        }

        private bool UNIPAYI_V
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYI_V);
            }
        }

        private bool KIOSKIII
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.isKiosk() || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII);
            }
        }

        private bool VENDIII
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII);
            }
        }

        private bool VENDI
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI);
            }
        }

        private bool UNIPAY
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY);
            }
        }

        private bool MINISMARTII
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII);
            }
        }

        private bool L100
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L100) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled(""));
            }
        }

        private bool L80
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L80) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l80PassthroughEnabled(""));
            }
        }

        private bool K100
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_K100);
            }
        }

        private bool CM100
        {
            get
            {
                if (comm == null)
                    return false;

				return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_CM100);
            }
        }

        private bool SECUREMAG
        {
            get
            {
                if (comm == null)
                    return false;

                return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IMAG) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG2SE) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAGIII) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO));
            }
        }

        private bool SECUREKEY
        {
            get
            {
                if (comm == null)
                    return false;

                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREKEY;
            }
        }

        private bool SREDKEY2
        {
            get
            {
                if (comm == null)
                    return false;

                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2;
            }
        }

        private bool BTPAY
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY);
            }
        }

        private bool BTMAG
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG);
            }
        }

        private bool UNIMAG
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG);
            }
        }

        private bool UNIMAG_PRO
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO);
            }
        }

        private bool TMS
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TMS);
            }
        }

        private bool PIP
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_PIP);
            }
        }

    }
}
