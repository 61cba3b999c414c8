/*
 * Binds one device's settings and live status, held in a shared garvetor_information object, to a
 * WPF panel, and turns user edits into CanData command frames. A periodic caller runs update().
 * update() first shows or hides the panel from the device info. Then each update_ method copies
 * one value from info into a private cache field and its control, but only when the two differ.
 * Edit handlers go the other way: they validate a text box or read a combo index, build a frame
 * with cw 2 for a setting or cw 3 for an action, and pass it to info.sendCommand. They then store
 * the accepted value in both info and the cache, so the next update() leaves the control alone.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;

namespace GARVETOR
{
	public partial class garvetor_configurator : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Mode codes stored in action_item_info.mode. btn_demo_write_Click dispatches on them, and
		/// an item whose mode matches none of the four sends nothing.
		/// </summary>
		private const byte ACTION_MODE_ZERO = 1;
		private const byte ACTION_MODE_SPD = 2;
		private const byte ACTION_MODE_POS = 3;
		private const byte ACTION_MODE_DELAY = 4;
		/// <summary>
		/// One entry of the demo action list. Zero items carry no data. Speed items use fdata.
		/// Delay items use idata_a. Position items use idata_a for the position and fdata for the
		/// speed.
		/// </summary>
		internal struct action_item_info
		{
			public byte mode;
			public int idata_a;
			public int idata_b;
			public float fdata;
		};
		/// <summary>
		/// Demo actions in the order they were added. The add handlers keep this list
		/// index-for-index with the TextBlocks in action_list and cap it at 16 entries.
		/// </summary>
		private List<action_item_info> action_items = new List<action_item_info>();
		/// <summary>
		/// Cached layout keys compared against info in update_garvetor_type. They start at
		/// undefined markers (0xff for v_ctrl), so the first poll with real values rewrites the
		/// matching rows.
		/// </summary>
		public byte v_type = (byte)ProgramType._UNDEFINE_;
		public byte v_mcs = (byte)CurrentType._UNDEFINE_;
		public byte v_ctrl = 0xff;
		public byte v_nmos = (byte)MosType._UNDEFINE_;

		/// <summary>
		/// Shared device model. Every update_ method reads it and every edit handler writes it.
		/// update() and the change_ methods use it without a null test, while the SelectionChanged
		/// handlers test it first.
		/// </summary>
		public garvetor_information info { get; set; }

		/// <summary>
		/// Shows the panel while info carries a device string and hides it otherwise. The text box
		/// itself is the cache: the branch runs only when its text differs from info.devInfo. While
		/// devInfo is null, the empty text never equals null, so every pass re-hides the panel,
		/// calls info.reset() and clears isCfg again.
		/// </summary>
		public void update_visible()
		{
			if (garvetor_devinfo.Text.Equals(info.devInfo) == false)
			{
				if (info.devInfo == null)
				{
					this.Visibility = Visibility.Hidden;
					this.garvetor_devinfo.Text = "";
					// reset() runs before isCfg is cleared, so isCfg ends false whatever reset()
					// leaves in it.
					info.reset();
					info.isCfg = false;
				}
				else
				{
					this.Visibility = Visibility.Visible;
					// Copying the string into the box makes the next pass find them equal and skip
					// this branch.
					this.garvetor_devinfo.Text = info.devInfo;
				}
			}
		}

		/// <summary>
		/// Enables the parameter expander and the save button together from info.isCfg. The
		/// expander's current enabled state serves as the cache, so both controls are written only
		/// when isCfg flips.
		/// </summary>
		public void update_cfg_res()
		{
			if (expander_parameters.IsEnabled != info.isCfg)
			{
				expander_parameters.IsEnabled = info.isCfg;
				btn_sav.IsEnabled = info.isCfg;
			}
		}

		/// <summary>
		/// Backing value for CID; the property setter below also drives the id label.
		/// </summary>
		private int _CID = 0;
		public int CID
		{
			get
			{
				return _CID;
			}
			set
			{
				// A nonzero id is shown with a leading hash, e.g. 5 becomes "#5". Zero hides the
				// id row and leaves the old label text in place.
				_CID = value;
				if (_CID != 0)
				{
					garvetor_cid.Text = "#" + _CID;
				}
				else
				{
					param_item_cid.Visibility = Visibility.Hidden;
				}
			}
		}

		/// <summary>
		/// Rearranges which parameter rows are visible from four descriptors in info: current type,
		/// control flag, program type and drive type. Each block compares its cached copy with info
		/// and acts only on a change, so the layout work happens once per transition rather than on
		/// every poll.
		/// </summary>
		public void update_garvetor_type()
		{
			if (v_mcs != info.v_mcs)
			{
				v_mcs = info.v_mcs;
				// Current type _2A5_ hides the three step-setting choices 64, 128 and 256; any
				// other value shows them.
				if (v_mcs == (byte)CurrentType._2A5_)
				{
					param_mcs_64.Visibility = Visibility.Hidden;
					param_mcs_128.Visibility = Visibility.Hidden;
					param_mcs_256.Visibility = Visibility.Hidden;
				}
				else
				{
					param_mcs_64.Visibility = Visibility.Visible;
					param_mcs_128.Visibility = Visibility.Visible;
					param_mcs_256.Visibility = Visibility.Visible;
				}
			}

			if (v_ctrl != info.v_ctrl)
			{
				v_ctrl = info.v_ctrl;
				// A v_ctrl of 0 shows the cra, crn and crh rows, and any nonzero value hides all
				// three. These are the rows whose change_ handlers check against info.CUR_MAX.
				if (v_ctrl == 0)
				{
					param_item_cra.Visibility = Visibility.Visible;
					param_item_crn.Visibility = Visibility.Visible;
					param_item_crh.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_cra.Visibility = Visibility.Hidden;
					param_item_crn.Visibility = Visibility.Hidden;
					param_item_crh.Visibility = Visibility.Hidden;
				}
			}

			if (v_type != info.v_type)
			{
				v_type = info.v_type;

				// DC and STEP hide every encoder row and the encoder clear button, and BLDC and
				// _5PHASE_ show them. Any other type value leaves these rows as they were.
				if ((v_type == (byte)ProgramType.DC) || (v_type == (byte)ProgramType.STEP))
				{
					param_item_edir.Visibility = Visibility.Hidden;
					param_item_elns.Visibility = Visibility.Hidden;
					param_item_emod.Visibility = Visibility.Hidden;
					param_item_erty.Visibility = Visibility.Hidden;
					param_item_estp.Visibility = Visibility.Hidden;
					param_item_ewr.Visibility = Visibility.Hidden;
					param_item_ez.Visibility = Visibility.Hidden;
					param_item_eratio.Visibility = Visibility.Hidden;
					param_item_esds.Visibility = Visibility.Hidden;
					btn_eclr.Visibility = Visibility.Hidden;
				}
				else if ((v_type == (byte)ProgramType.BLDC) || (v_type == (byte)ProgramType._5PHASE_))
				{
					param_item_edir.Visibility = Visibility.Visible;
					param_item_elns.Visibility = Visibility.Visible;
					param_item_emod.Visibility = Visibility.Visible;
					param_item_erty.Visibility = Visibility.Visible;
					param_item_estp.Visibility = Visibility.Visible;
					param_item_ewr.Visibility = Visibility.Visible;
					param_item_ez.Visibility = Visibility.Visible;
					// The firmware gate is evaluated only inside this v_type change block, so a
					// later change of info.v_ver alone does not re-run it. Example: BLDC with
					// v_ver 11014 hides eratio and esds, and with 11015 shows them.
					if (info.v_ver >= 11015)
					{
						param_item_eratio.Visibility = Visibility.Visible;
						param_item_esds.Visibility = Visibility.Visible;
					} else
					{
						// old firmware version, can't support eratio and esds
						param_item_eratio.Visibility = Visibility.Hidden;
						param_item_esds.Visibility = Visibility.Hidden;
					}
					btn_eclr.Visibility = Visibility.Visible;
				}

				// Second table keyed on the same type, for the sds group, the zcr group and
				// zero-mode items 5 and 6. DC hides all four. BLDC shows zcr and item 6. STEP
				// shows sds, zcr and item 5. _5PHASE_ shows all four.
				if (v_type == (byte)ProgramType.DC)
				{
					g_param_sds.Visibility = Visibility.Hidden;
					g_param_zcr.Visibility = Visibility.Hidden;
					param_zmd_item5.Visibility = Visibility.Hidden;
					param_zmd_item6.Visibility = Visibility.Hidden;
				}
				else if (v_type == (byte)ProgramType.BLDC)
				{
					g_param_sds.Visibility = Visibility.Hidden;
					g_param_zcr.Visibility = Visibility.Visible;
					param_zmd_item5.Visibility = Visibility.Hidden;
					param_zmd_item6.Visibility = Visibility.Visible;
				}
				else if (v_type == (byte)ProgramType.STEP)
				{
					g_param_sds.Visibility = Visibility.Visible;
					g_param_zcr.Visibility = Visibility.Visible;
					param_zmd_item5.Visibility = Visibility.Visible;
					param_zmd_item6.Visibility = Visibility.Hidden;
				}
				else if (v_type == (byte)ProgramType._5PHASE_)
				{
					g_param_sds.Visibility = Visibility.Visible;
					g_param_zcr.Visibility = Visibility.Visible;
					param_zmd_item5.Visibility = Visibility.Visible;
					param_zmd_item6.Visibility = Visibility.Visible;
				}
			}
			if (v_nmos != info.v_nmos)
			{
				v_nmos = info.v_nmos;
				// A v_nmos of 0 hides the three output-drive groups that btn_nmos1..3 and
				// btn_sv1..3 act on, and any other value shows them.
				if (v_nmos == 0)
				{
					nmos1_group.Visibility = Visibility.Hidden;
					nmos2_group.Visibility = Visibility.Hidden;
					nmos3_group.Visibility = Visibility.Hidden;
				}
				else
				{
					nmos1_group.Visibility = Visibility.Visible;
					nmos2_group.Visibility = Visibility.Visible;
					nmos3_group.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Pushes info.bdr into the baud combo box as a selection index. The cache is written
		/// before SelectedIndex, so the SelectionChanged handler that fires finds info.bdr already
		/// equal to the new index and sends no frame.
		/// </summary>
		public void update_bdr()
		{
			if (bdr != info.bdr)
			{
				bdr = info.bdr;
				param_bdr.SelectedIndex = (int)bdr;
			}
		}
		/// <summary>
		/// Starts at 10, so an info.bdr of exactly 10 does not touch the combo box until it changes
		/// to something else.
		/// </summary>
		private uint bdr = 10;

		/// <summary>
		/// The id is one-based while the combo box is zero-based: cid 1 selects index 0 and cid 4
		/// selects index 3. param_cid_SelectionChanged adds the 1 back.
		/// </summary>
		public void update_cid()
		{
			if (cid != info.cid)
			{
				cid = info.cid;
				param_cid.SelectedIndex = (int)cid - 1;
			}
		}
		private uint cid = 1;

		/// <summary>
		/// Same cache-then-select order as update_bdr, so the programmatic selection does not echo
		/// a frame back to the device.
		/// </summary>
		public void update_mcs()
		{
			if (mcs != info.mcs)
			{
				mcs = info.mcs;
				param_mcs.SelectedIndex = (int)mcs;
			}
		}
		/// <summary>
		/// Starts at 5, so an info.mcs of 5 leaves the combo box as loaded until the value changes.
		/// </summary>
		private uint mcs = 5;

		/// <summary>
		/// Text values follow the same compare-then-write pattern. "d" prints the integer plainly,
		/// e.g. 12000 shows as "12000".
		/// </summary>
		public void update_vol()
		{
			if (vol != info.vol)
			{
				vol = info.vol;
				param_vol.Text = vol.ToString("d");
			}
		}
		private int vol = 0;

		public void update_sps()
		{
			if (sps != info.sps)
			{
				sps = info.sps;
				param_sps.Text = sps.ToString("d");
			}
		}
		private int sps = 0;

		/// <summary>
		/// "f0" rounds only the displayed text, e.g. 1500.6 shows as "1501" while the cache keeps
		/// 1500.6 for the next comparison.
		/// </summary>
		public void update_spd()
		{
			if (spd != info.spd)
			{
				spd = info.spd;
				param_spd.Text = spd.ToString("f0");
			}
		}
		private float spd = 0;

		public void update_acc()
		{
			if (acc != info.acc)
			{
				acc = info.acc;
				param_acc.Text = acc.ToString("f0");
			}
		}
		/// <summary>
		/// Starts at 12000, so an info.acc of exactly 12000 is not written into the box on the
		/// first pass.
		/// </summary>
		private float acc = 12000f;

		public void update_dec()
		{
			if (dec != info.dec)
			{
				dec = info.dec;
				param_dec.Text = dec.ToString("f0");
			}
		}
		private float dec = 0;

		/// <summary>
		/// One decimal place here, e.g. 1.27 shows as "1.3"; change_cra writes two places when the
		/// user commits an edit.
		/// </summary>
		public void update_cra()
		{
			if (cra != info.cra)
			{
				cra = info.cra;
				param_cra.Text = cra.ToString("f1");
			}
		}
		private float cra = 0;

		public void update_crn()
		{
			if (crn != info.crn)
			{
				crn = info.crn;
				param_crn.Text = crn.ToString("f1");
			}
		}
		private float crn = 0;

		public void update_crh()
		{
			if (crh != info.crh)
			{
				crh = info.crh;
				param_crh.Text = crh.ToString("f1");
			}
		}
		private float crh = 0;

		/// <summary>
		/// The s?f and s?r indices also act as the neighbour bytes of the grouped frames sent by
		/// the s?f and s?r SelectionChanged handlers, so these caches must track info for those
		/// frames to carry the right values.
		/// </summary>
		public void update_s1f()
		{
			if (s1f != info.s1f)
			{
				s1f = info.s1f;
				param_s1f.SelectedIndex = (int)s1f;
			}
		}
		private uint s1f = 0;

		public void update_s1r()
		{
			if (s1r != info.s1r)
			{
				s1r = info.s1r;
				param_s1r.SelectedIndex = (int)s1r;
			}
		}
		private uint s1r = 0;

		public void update_s2f()
		{
			if (s2f != info.s2f)
			{
				s2f = info.s2f;
				param_s2f.SelectedIndex = (int)s2f;
			}
		}
		private uint s2f = 0;

		public void update_s2r()
		{
			if (s2r != info.s2r)
			{
				s2r = info.s2r;
				param_s2r.SelectedIndex = (int)s2r;
			}
		}
		private uint s2r = 0;

		public void update_s3f()
		{
			if (s3f != info.s3f)
			{
				s3f = info.s3f;
				param_s3f.SelectedIndex = (int)s3f;
			}
		}
		private uint s3f = 0;

		public void update_s3r()
		{
			if (s3r != info.s3r)
			{
				s3r = info.s3r;
				param_s3r.SelectedIndex = (int)s3r;
			}
		}
		private uint s3r = 0;

		public void update_s4f()
		{
			if (s4f != info.s4f)
			{
				s4f = info.s4f;
				param_s4f.SelectedIndex = (int)s4f;
			}
		}
		private uint s4f = 0;

		public void update_s4r()
		{
			if (s4r != info.s4r)
			{
				s4r = info.s4r;
				param_s4r.SelectedIndex = (int)s4r;
			}
		}
		private uint s4r = 0;

		public void update_s5f()
		{
			if (s5f != info.s5f)
			{
				s5f = info.s5f;
				param_s5f.SelectedIndex = (int)s5f;
			}
		}
		private uint s5f = 0;

		public void update_s5r()
		{
			if (s5r != info.s5r)
			{
				s5r = info.s5r;
				param_s5r.SelectedIndex = (int)s5r;
			}
		}
		private uint s5r = 0;

		public void update_s6f()
		{
			if (s6f != info.s6f)
			{
				s6f = info.s6f;
				param_s6f.SelectedIndex = (int)s6f;
			}
		}
		private uint s6f = 0;

		public void update_s6r()
		{
			if (s6r != info.s6r)
			{
				s6r = info.s6r;
				param_s6r.SelectedIndex = (int)s6r;
			}
		}
		private uint s6r = 0;

		/// <summary>
		/// Unlike the other update_ methods, the check box enable runs on every pass, outside the
		/// change test. The box is enabled only while s1 equals 1; any other index disables it.
		/// </summary>
		public void update_s1()
		{
			if (s1 != info.s1)
			{
				s1 = info.s1;
				param_s1.SelectedIndex = (int)s1;
			}
			chkbox_s1.IsEnabled = (s1 == 1);
		}
		private uint s1 = 0;

		/// <summary>
		/// Same as update_s1 for output 2; chkbox_s2 is live only while s2 is 1.
		/// </summary>
		public void update_s2()
		{
			if (s2 != info.s2)
			{
				s2 = info.s2;
				param_s2.SelectedIndex = (int)s2;
			}
			chkbox_s2.IsEnabled = (s2 == 1);
		}
		private uint s2 = 0;

		/// <summary>
		/// Output 3 counterpart of update_s1.
		/// </summary>
		public void update_s3()
		{
			if (s3 != info.s3)
			{
				s3 = info.s3;
				param_s3.SelectedIndex = (int)s3;
			}
			chkbox_s3.IsEnabled = (s3 == 1);
		}
		private uint s3 = 0;

		/// <summary>
		/// Output 4 counterpart of update_s1.
		/// </summary>
		public void update_s4()
		{
			if (s4 != info.s4)
			{
				s4 = info.s4;
				param_s4.SelectedIndex = (int)s4;
			}
			chkbox_s4.IsEnabled = (s4 == 1);
		}
		private uint s4 = 0;

		/// <summary>
		/// Output 5 counterpart of update_s1.
		/// </summary>
		public void update_s5()
		{
			if (s5 != info.s5)
			{
				s5 = info.s5;
				param_s5.SelectedIndex = (int)s5;
			}
			chkbox_s5.IsEnabled = (s5 == 1);
		}
		private uint s5 = 0;

		/// <summary>
		/// Output 6 counterpart of update_s1.
		/// </summary>
		public void update_s6()
		{
			if (s6 != info.s6)
			{
				s6 = info.s6;
				param_s6.SelectedIndex = (int)s6;
			}
			chkbox_s6.IsEnabled = (s6 == 1);
		}
		private uint s6 = 0;

		public void update_pae()
		{
			if (pae != info.pae)
			{
				pae = info.pae;
				param_pae.SelectedIndex = (int)pae;
			}
		}
		private uint pae = 0;

		/// <summary>
		/// The zero-mode index also selects, through update_garvetor_type, which of items 5 and 6
		/// are visible; this method only sets the selection.
		/// </summary>
		public void update_zmd()
		{
			if (zmd != info.zmd)
			{
				zmd = info.zmd;
				param_zmd.SelectedIndex = (int)zmd;
			}
		}
		private uint zmd = 0;

		public void update_zar()
		{
			if (zar != info.zar)
			{
				zar = info.zar;
				param_zar.SelectedIndex = (int)zar;
			}
		}
		private uint zar = 0;

		public void update_osv()
		{
			if (osv != info.osv)
			{
				osv = info.osv;
				param_osv.SelectedIndex = (int)osv;
			}
		}
		private uint osv = 0;

		public void update_snr()
		{
			if (snr != info.snr)
			{
				snr = info.snr;
				param_snr.SelectedIndex = (int)snr;
			}
		}
		private uint snr = 0;

		/// <summary>
		/// Zero-search value is shown rounded to a whole number, e.g. 250.4 as "250".
		/// </summary>
		public void update_zsd()
		{
			if (zsd != info.zsd)
			{
				zsd = info.zsd;
				param_zsd.Text = zsd.ToString("f0");
			}
		}
		private float zsd = 0;

		public void update_zsp()
		{
			if (zsp != info.zsp)
			{
				zsp = info.zsp;
				param_zsp.Text = zsp.ToString("d");
			}
		}
		private int zsp = 0;

		/// <summary>
		/// Two decimals, e.g. 1.5 shows as "1.50".
		/// </summary>
		public void update_zcr()
		{
			if (zcr != info.zcr)
			{
				zcr = info.zcr;
				param_zcr.Text = zcr.ToString("f2");
			}
		}
		private float zcr = 0;

		public void update_sds()
		{
			if (sds != info.sds)
			{
				sds = info.sds;
				param_sds.Text = sds.ToString("d");
			}
		}
		private int sds = 0;

		/// <summary>
		/// msr, msv, psr and psv form one four-byte group frame; see param_msr_SelectionChanged.
		/// </summary>
		public void update_msr()
		{
			if (msr != info.msr)
			{
				msr = info.msr;
				param_msr.SelectedIndex = (int)msr;
			}
		}
		private uint msr = 0;

		public void update_msv()
		{
			if (msv != info.msv)
			{
				msv = info.msv;
				param_msv.SelectedIndex = (int)msv;
			}
		}
		private uint msv = 0;

		public void update_psr()
		{
			if (psr != info.psr)
			{
				psr = info.psr;
				param_psr.SelectedIndex = (int)psr;
			}
		}
		private uint psr = 0;

		public void update_psv()
		{
			if (psv != info.psv)
			{
				psv = info.psv;
				param_psv.SelectedIndex = (int)psv;
			}
		}
		private uint psv = 0;

		public void update_emod()
		{
			if (emod != info.emod)
			{
				emod = info.emod;
				param_emod.SelectedIndex = (int)emod;
			}
		}
		private uint emod = 0;

		/// <summary>
		/// Encoder values are unsigned and shown with "d", e.g. 1000 as "1000".
		/// </summary>
		public void update_elns()
		{
			if (elns != info.elns)
			{
				elns = info.elns;
				param_elns.Text = elns.ToString("d");
			}
		}
		private uint elns = 0;

		public void update_estp()
		{
			if (estp != info.estp)
			{
				estp = info.estp;
				param_estp.Text = estp.ToString("d");
			}
		}
		private uint estp = 0;

		public void update_erty()
		{
			if (erty != info.erty)
			{
				erty = info.erty;
				param_erty.Text = erty.ToString("d");
			}
		}
		private uint erty = 0;

		public void update_ez()
		{
			if (ez != info.ez)
			{
				ez = info.ez;
				param_ez.Text = ez.ToString("d");
			}
		}
		private uint ez = 0;

		public void update_edir()
		{
			if (edir != info.edir)
			{
				edir = info.edir;
				param_edir.SelectedIndex = (int)edir;
			}
		}
		private uint edir = 0;

		public void update_ewr()
		{
			if (ewr != info.ewr)
			{
				ewr = info.ewr;
				param_ewr.SelectedIndex = (int)ewr;
			}
		}
		private uint ewr = 0;

		/// <summary>
		/// "f" without a precision uses the culture's default number of decimals, two under the
		/// invariant culture.
		/// </summary>
		public void update_eratio()
		{
			if (eratio != info.eratio)
			{
				eratio = info.eratio;
				param_eratio.Text = eratio.ToString("f");
			}
		}
		private float eratio = 0;

		public void update_esds()
		{
			if (esds != info.esds)
			{
				esds = info.esds;
				param_esds.Text = esds.ToString("f");
			}
		}
		private float esds = 0;

		public void update_dmd()
		{
			if (dmd != info.dmd)
			{
				dmd = info.dmd;
				param_dmd.SelectedIndex = (int)dmd;
			}
		}
		private uint dmd = 0;

		public void update_dar()
		{
			if (dar != info.dar)
			{
				dar = info.dar;
				param_dar.Text = dar.ToString("d");
			}
		}
		private uint dar = 0;

		/// <summary>
		/// Live speed readout. It has no edit handler and changes only when info.curSpd changes.
		/// </summary>
		public void update_cur_spd()
		{
			if (curSpd != info.curSpd)
			{
				curSpd = info.curSpd;
				garvetor_speed.Text = curSpd.ToString("f0");
			}
			
		}
		private float curSpd = 0.0f;

		/// <summary>
		/// Live position readout, written only when info.curPos changes.
		/// </summary>
		public void update_cur_pos()
		{
			if (curPos != info.curPos)
			{
				curPos = info.curPos;
				garvetor_position.Text = curPos.ToString("d");
			}
		}
		private int curPos = 0;

		/// <summary>
		/// Three brushes shared by all status flags. Fault bits use flag_color_wrong when set,
		/// other bits use flag_color_enable, and every cleared bit uses flag_color_disable.
		/// </summary>
		private SolidColorBrush flag_color_wrong = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF700000"));
		private SolidColorBrush flag_color_disable = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD0D0D0"));
		private SolidColorBrush flag_color_enable = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF007000"));
		/// <summary>
		/// Recolours only the flags whose bit differs between the cached word and info.status. The
		/// bits tested are each power of two from 0x1 to 0x4000, then 0x10000, 0x20000, 0x100000,
		/// 0x200000, 0x400000 and 0x1000000; other bits change no flag. Example: a cached 0x0001
		/// and a new 0x0041 differ only in 0x40, so only the FLT flag is recoloured.
		/// </summary>
		public void update_status()
		{
			if (status != info.status)
			{
				// status1
				if ((status & 0x00000001) != (info.status & 0x00000001))
				{
					if ((info.status & 0x00000001) == 0x00000001)
					{
						garvetor_flag_s1.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_s1.Background = flag_color_disable;
					}
				}

				// status2
				if ((status & 0x00000002) != (info.status & 0x00000002))
				{
					if ((info.status & 0x00000002) == 0x00000002)
					{
						garvetor_flag_s2.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_s2.Background = flag_color_disable;
					}
				}

				// status3
				if ((status & 0x00000004) != (info.status & 0x00000004))
				{
					if ((info.status & 0x00000004) == 0x00000004)
					{
						garvetor_flag_s3.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_s3.Background = flag_color_disable;
					}
				}

				// status4
				if ((status & 0x00000008) != (info.status & 0x00000008))
				{
					if ((info.status & 0x00000008) == 0x00000008)
					{
						garvetor_flag_s4.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_s4.Background = flag_color_disable;
					}
				}

				// status P
				if ((status & 0x00000010) != (info.status & 0x00000010))
				{
					if ((info.status & 0x00000010) == 0x00000010)
					{
						garvetor_flag_pos.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_pos.Background = flag_color_disable;
					}
				}

				// status S
				if ((status & 0x00000020) != (info.status & 0x00000020))
				{
					if ((info.status & 0x00000020) == 0x00000020)
					{
						garvetor_flag_spd.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_spd.Background = flag_color_disable;
					}
				}

				// status FLT
				if ((status & 0x00000040) != (info.status & 0x00000040))
				{
					if ((info.status & 0x00000040) == 0x00000040)
					{
						garvetor_flag_flt.Background = flag_color_wrong;
					}
					else
					{
						garvetor_flag_flt.Background = flag_color_disable;
					}
				}

				// status org
				if ((status & 0x00000080) != (info.status & 0x00000080))
				{
					if ((info.status & 0x00000080) == 0x00000080)
					{
						garvetor_flag_org.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_org.Background = flag_color_disable;
					}
				}

				// status STP
				if ((status & 0x00000100) != (info.status & 0x00000100))
				{
					if ((info.status & 0x00000100) == 0x00000100)
					{
						garvetor_flag_stp.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_stp.Background = flag_color_disable;
					}
				}

				// status WRG_CMD
				if ((status & 0x00000200) != (info.status & 0x00000200))
				{
					if ((info.status & 0x00000200) == 0x00000200)
					{
						garvetor_flag_wrg_cmd.Background = flag_color_wrong;
					}
					else
					{
						garvetor_flag_wrg_cmd.Background = flag_color_disable;
					}
				}

				// status FLASH_ERR
				if ((status & 0x00000400) != (info.status & 0x00000400))
				{
					if ((info.status & 0x00000400) == 0x00000400)
					{
						garvetor_flag_flash_err.Background = flag_color_wrong;
					}
					else
					{
						garvetor_flag_flash_err.Background = flag_color_disable;
					}
				}

				// status DEMO
				if ((status & 0x00000800) != (info.status & 0x00000800))
				{
					if ((info.status & 0x00000800) == 0x00000800)
					{
						garvetor_flag_demo.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_demo.Background = flag_color_disable;
					}
				}

				// status HS
				if ((status & 0x00001000) != (info.status & 0x00001000))
				{
					if ((info.status & 0x00001000) == 0x00001000)
					{
						garvetor_flag_hs.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_hs.Background = flag_color_disable;
					}
				}

				// status PWR
				if ((status & 0x00002000) != (info.status & 0x00002000))
				{
					if ((info.status & 0x00002000) == 0x00002000)
					{
						garvetor_flag_pwr.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_pwr.Background = flag_color_disable;
					}
				}

				// status ZERO
				if ((status & 0x00004000) != (info.status & 0x00004000))
				{
					if ((info.status & 0x00004000) == 0x00004000)
					{
						garvetor_flag_zero.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_zero.Background = flag_color_disable;
					}
				}

				// status5
				if ((status & 0x00010000) != (info.status & 0x00010000))
				{
					if ((info.status & 0x00010000) == 0x00010000)
					{
						garvetor_flag_s5.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_s5.Background = flag_color_disable;
					}
				}

				// status6
				if ((status & 0x00020000) != (info.status & 0x00020000))
				{
					if ((info.status & 0x00020000) == 0x00020000)
					{
						garvetor_flag_s6.Background = flag_color_enable;
					}
					else
					{
						garvetor_flag_s6.Background = flag_color_disable;
					}
				}

				// status OTS
				if ((status & 0x00100000) != (info.status & 0x00100000))
				{
					if ((info.status & 0x00100000) == 0x00100000)
					{
						garvetor_flag_ots.Background = flag_color_wrong;
					}
					else
					{
						garvetor_flag_ots.Background = flag_color_disable;
					}
				}

				// status OCP
				if ((status & 0x00200000) != (info.status & 0x00200000))
				{
					if ((info.status & 0x00200000) == 0x00200000)
					{
						garvetor_flag_ocp.Background = flag_color_wrong;
					}
					else
					{
						garvetor_flag_ocp.Background = flag_color_disable;
					}
				}

				// status UV
				if ((status & 0x00400000) != (info.status & 0x00400000))
				{
					if ((info.status & 0x00400000) == 0x00400000)
					{
						garvetor_flag_uv.Background = flag_color_wrong;
					}
					else
					{
						garvetor_flag_uv.Background = flag_color_disable;
					}
				}

				// status ENC_ERR
				if ((status & 0x01000000) != (info.status & 0x01000000))
				{
					if ((info.status & 0x01000000) == 0x01000000)
					{
						garvetor_flag_enc_err.Background = flag_color_wrong;
					}
					else
					{
						garvetor_flag_enc_err.Background = flag_color_disable;
					}
				}

				// Stored last, so every test above compares the new word against the previous one.
				status = info.status;
			}
		}
		private uint status = 0;

		/// <summary>
		/// Mirrors info.targetPos into the target box. A pending edit that has not been committed
		/// is overwritten only when info's value changes.
		/// </summary>
		public void update_target_pos()
		{
			if (targetPos != info.targetPos)
			{
				targetPos = info.targetPos;
				ctrl_target_pos.Text = targetPos.ToString("d");
			}
		}
		private int targetPos = 0;

		/// <summary>
		/// One polling pass. update_visible and update_cfg_res run first because they decide
		/// visibility and enablement, and update_visible may reset info. The field refreshes run
		/// only while the panel is visible, so a hidden panel keeps its caches unchanged until it
		/// is shown again.
		/// </summary>
		public void update()
		{
			this.update_visible();
			this.update_cfg_res();
			if (this.Visibility == Visibility.Visible)
			{
				this.update_garvetor_type();
				this.update_cur_spd();
				this.update_cur_pos();
				this.update_status();
				this.update_target_pos();

				this.update_bdr();
				this.update_cid();
				this.update_mcs();
				this.update_vol();
				this.update_sps();
				this.update_spd();
				this.update_acc();
				this.update_dec();
				this.update_cra();
				this.update_crn();
				this.update_crh();

				this.update_s1f();
				this.update_s1r();
				this.update_s2f();
				this.update_s2r();
				this.update_s3f();
				this.update_s3r();
				this.update_s4f();
				this.update_s4r();
				this.update_s5f();
				this.update_s5r();
				this.update_s6f();
				this.update_s6r();
				this.update_s1();
				this.update_s2();
				this.update_s3();
				this.update_s4();
				this.update_s5();
				this.update_s6();
				this.update_pae();
				this.update_zmd();
				this.update_zar();
				this.update_osv();
				this.update_snr();
				this.update_zsd();
				this.update_zsp();
				this.update_zcr();
				this.update_sds();
				this.update_dmd();

				this.update_msr();
				this.update_msv();
				this.update_psr();
				this.update_psv();

				this.update_emod();
				this.update_elns();
				this.update_estp();
				this.update_erty();
				this.update_ez();
				this.update_edir();
				this.update_ewr();
				this.update_eratio();
				this.update_esds();

				this.update_dar();
			}
		}

		public garvetor_configurator()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Starts hidden; update_visible reveals the panel once info carries a device string.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Hidden;				
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		// target position
		private void ctrl_target_pos_LostFocus(object sender, RoutedEventArgs e)
		{
			change_target_pos();
		}
		/// <summary>
		/// Return commits without moving focus, and leaving the box commits again. The second call
		/// finds the value unchanged and only rewrites the text.
		/// </summary>
		private void ctrl_target_pos_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_target_pos();
			}
		}
		/// <summary>
		/// Validates the target box and stores the value in info.targetPos and the cache. It sends
		/// nothing: the position goes out when btn_pos or btn_rmv is clicked. Text that is not a
		/// 32-bit integer, e.g. "abc" or "3000000000", falls back to info.targetPos and posts the
		/// message with statusMode 2.
		/// </summary>
		private void change_target_pos()
		{
			Int32 v;
			v = info.targetPos;

			String errMsg = null;

			try
			{
				v = Int32.Parse(ctrl_target_pos.Text);
			}
			catch
			{
				v = info.targetPos;
				errMsg = "error, valid position range is (-2147483647, 2147483647).";
			}
			finally
			{
				// Int32.MinValue (-2147483648) parses but is below -2147483647, so it is reverted.
				if ((v > Int32.MaxValue) || (v < -2147483647))
				{
					v = info.targetPos;
					errMsg = "invalid target position, valid position range is (-2147483647, 2147483647).";
				}

				// The box is rewritten even on success, normalising for example "+0042" to "42".
				ctrl_target_pos.Text = v.ToString("d");

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.targetPos != v)
				{
					// Updating the cache with info keeps update_target_pos from writing the box
					// again on the next pass.
					targetPos = info.targetPos = v;
				}
			}
		}

		// spd
		private void param_spd_LostFocus(object sender, RoutedEventArgs e)
		{
			change_spd();
		}
		/// <summary>
		/// Return and focus loss both commit. Committing the same text twice sends one frame,
		/// because the second run finds info.spd equal.
		/// </summary>
		private void param_spd_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_spd();
			}
		}
		/// <summary>
		/// Order is parse, range check, report, send, store. A parse failure and an out-of-range
		/// value both revert to info.spd. The finally block runs in either case, so the box always
		/// ends showing the kept value. Bounds are inclusive: 192000 is accepted and 192000.5 is
		/// reverted.
		/// </summary>
		private void change_spd()
		{
			float v;

			v = info.spd;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_spd.Text);
			}
			catch
			{
				v = info.spd;
				errMsg = "error speed, valid speed range is (-192000, 192000).";
			}
			finally
			{
				if ((v > 192000f) || (v < -192000f))
				{
					v = info.spd;
					errMsg = "wrong speed, valid speed range is (-192000, 192000).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				// Only a value that differs from info is sent, so retyping the current value or
				// landing on a reverted value produces no frame.
				if (info.spd != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: SPD;
					// Data: param_spd(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					// The payload is val.uData split into four bytes, most significant first; a
					// uData of 0x12345678 goes out as 12 34 56 78.
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.SPD;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				// The value sent and stored keeps its fraction, e.g. 1500.4, while the box shows
				// "1500".
				param_spd.Text = v.ToString("f0");
				// Storing into both info and the cache makes the next update_spd find them equal
				// and leave the formatted text alone.
				spd = info.spd = v;
			}
		}

		// Command List
		/******************************************************************************************************************
		 ** Control CMD
		 *****************************************************************************************************************/
		private void btn_ena_Click(object sender, RoutedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: enable;
			// Data: null;
			//

			CanData data = new CanData();

			// Control frames use cw 3 with the action code in addr_cmd; enable uses code 1 and a
			// null payload. The other no-payload buttons below differ only in the code: 2, 5, 4,
			// 9, 10 and 3.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 1;
			data.data = null;
			info.sendCommand(data);

		}

		private void btn_off_Click(object sender, RoutedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: disable;
			// Data: null;
			//

			CanData data = new CanData();

			// Same frame as enable with code 2.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 2;
			data.data = null;
			info.sendCommand(data);
		}

		private void btn_mov_Click(object sender, RoutedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: move;
			// Data: null;
			//

			CanData data = new CanData();

			// Code 5, no payload. The position used by moves is sent separately by btn_pos or
			// btn_rmv.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 5;
			data.data = null;
			info.sendCommand(data);
		}

		private void btn_pos_Click(object sender, RoutedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: move_position;
			// Data: target_position;
			//
			try
			{
				// Reads the target box text directly, not info.targetPos, so an edit not yet
				// committed by Return or focus loss is still used. A parse failure throws before
				// sendCommand, and the empty catch ends the click with no frame and no message.
				garvetor_information.TokenValue val = new garvetor_information.TokenValue();
				val.iData = Int32.Parse(ctrl_target_pos.Text);

				CanData data = new CanData();

				data.target_id = info.Cid;
				data.source_id = 0;
				data.cw = 3;
				// Code 6 with the signed position in four bytes, most significant first, taken
				// from val.uData after val.iData is set.
				data.addr_cmd = 6;
				data.data = new byte[4];
				data.data[0] = (byte)((val.uData >> 24) & 0xff);
				data.data[1] = (byte)((val.uData >> 16) & 0xff);
				data.data[2] = (byte)((val.uData >> 8) & 0xff);
				data.data[3] = (byte)((val.uData >> 0) & 0xff);
				info.sendCommand(data);
			}
			catch
			{ }
		}

		private void btn_stp_Click(object sender, RoutedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: stop;
			// Data: null;
			//

			CanData data = new CanData();

			// Code 4, no payload.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 4;
			data.data = null;
			info.sendCommand(data);
		}

		private void btn_zero_start_Click(object sender, RoutedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: start zero;
			// Data: null;
			//

			CanData data = new CanData();

			// Code 9 starts the zero search; code 10 below stops it.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 9;
			data.data = null;
			info.sendCommand(data);
		}

		private void btn_zero_stop_Click(object sender, RoutedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: stop zero;
			// Data: null;
			//

			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 10;
			data.data = null;
			info.sendCommand(data);
		}

		private void btn_org_Click(object sender, RoutedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: move zero;
			// Data: null;
			//

			CanData data = new CanData();

			// Code 3, no payload.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 3;
			data.data = null;
			info.sendCommand(data);
		}

		/******************************************************************************************************************
		 ** CFG CMD
		 *****************************************************************************************************************/
		private void param_bdr_LostFocus(object sender, RoutedEventArgs e)
		{
		}
		/// <summary>
		/// Parses the baud box as a plain number instead of using the combo index. For either
		/// serial comm mode it keeps the value within 2400..921600 inclusive, e.g. 1200 is reverted
		/// and 115200 is kept. Other comm modes apply no range. No frame is sent, and it returns at
		/// once when info is null.
		/// </summary>
		private void change_bdr()
		{
			uint v;
			if (info != null)
				v = info.bdr;
			else
				return;

			String errMsg = null;

			try
			{
				v = UInt32.Parse(param_bdr.Text);
			}
			catch
			{
				v = info.bdr;
				errMsg = "error baudrate, valid baudrate range is (2400, 921600).";
			}
			finally
			{
				// The two mode branches apply identical bounds and differ only in the message
				// text.
				if (garvetor_information.commMode == garvetor_information.COMM_MODE_VU2)
				{
					// rs485, 2400 - 921600
					if ((v > 921600) || (v < 2400))
					{
						v = info.bdr;
						errMsg = "wrong baudrate, valid baudrate range for rs485 is (2400, 921600).";
					}
				}
				if (garvetor_information.commMode == garvetor_information.COMM_MODE_VU1)
				{
					// rs232, 2400 - 921600
					if ((v > 921600) || (v < 2400))
					{
						v = info.bdr;
						errMsg = "wrong baudrate, valid baudrate range for rs232 is (2400, 921600).";
					}
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}
				param_bdr.Text = v.ToString("d");
				bdr = info.bdr = v;
			}
		}

		private void expander_ctrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Sends the new one-based id as a four-byte big-endian payload, e.g. index 2 sends 00 00
		/// 00 03. The frame is addressed with info.Cid, which this handler does not change.
		/// </summary>
		private void param_cid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: CID;
			// Data: param_cid(v);
			//

			uint cv = (uint)param_cid.SelectedIndex;
			// With no selection, SelectedIndex is -1, which becomes 4294967295 as uint and wraps
			// to 0 after this addition.
			cv += 1;

			if (info != null)
			{
				if (info.cid != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.CID;
					data.data = new byte[4];

					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				// The UInt16 cast keeps only the low 16 bits, e.g. 70000 would be stored as 4464.
				cid = info.cid = (UInt16)cv;
			}
		}

		/// <summary>
		/// Sends the raw combo index as a four-byte big-endian value, e.g. index 5 sends 00 00 00
		/// 05, then stores the index in info and the cache.
		/// </summary>
		private void param_mcs_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: MCS;
			// Data: param_mcs(index);
			//

			uint cv = (uint)param_mcs.SelectedIndex;

			if (info != null)
			{
				if (info.mcs != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.MCS;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				mcs = info.mcs = cv;
			}
		}

		// acc
		private void param_acc_LostFocus(object sender, RoutedEventArgs e)
		{
			change_acc();
		}
		private void param_acc_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_acc();
			}
		}
		/// <summary>
		/// Same flow as change_spd with an inclusive range of 0 to 192000000. A negative entry such
		/// as -1 is reverted to info.acc.
		/// </summary>
		private void change_acc()
		{
			float v;

			v = info.acc;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_acc.Text);
			}
			catch
			{
				v = info.acc;
				errMsg = "error acc, valid acc range is (0, 192000000).";
			}
			finally
			{
				if ((v > 192000000f) || (v < 0f))
				{
					v = info.acc;
					errMsg = "wrong acc, valid acc range is (0, 192000000).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.acc != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: ACC;
					// Data: param_acc(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ACC;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_acc.Text = v.ToString("f0");
				acc = info.acc = v;
			}
		}

		// dec
		private void param_dec_LostFocus(object sender, RoutedEventArgs e)
		{
			change_dec();
		}
		private void param_dec_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_dec();
			}
		}
		/// <summary>
		/// Deceleration counterpart of change_acc with the same 0 to 192000000 bounds and register
		/// DEC.
		/// </summary>
		private void change_dec()
		{
			float v;

			v = info.dec;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_dec.Text);
			}
			catch
			{
				v = info.dec;
				errMsg = "error dec, valid dec range is (0, 192000000).";
			}
			finally
			{
				if ((v > 192000000f) || (v < 0f))
				{
					v = info.dec;
					errMsg = "wrong dec, valid dec range is (0, 192000000).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.dec != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: DEC;
					// Data: param_dec(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.DEC;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_dec.Text = v.ToString("f0");
				dec = info.dec = v;
			}
		}

		// cra
		private void param_cra_LostFocus(object sender, RoutedEventArgs e)
		{
			change_cra();
		}
		private void param_cra_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_cra();
			}
		}
		/// <summary>
		/// The upper bound comes from info.CUR_MAX at the moment of the edit. With CUR_MAX 2.5, an
		/// input of 2.5 is kept and 2.6 is reverted. The message prints the limit with two
		/// decimals.
		/// </summary>
		private void change_cra()
		{
			float v;

			v = info.cra;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_cra.Text);
			}
			catch
			{
				v = info.cra;
				errMsg = "error cra, valid cra range is (0, " + info.CUR_MAX.ToString("f2") + ").";
			}
			finally
			{
				if ((v > info.CUR_MAX) || (v < 0f))
				{
					v = info.cra;
					errMsg = "wrong cra, valid cra range is (0, " + info.CUR_MAX.ToString("f2") + ").";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.cra != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: CRA;
					// Data: param_cra(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.CRA;
					data.data = new byte[4];

					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				// Two decimals here, against one in update_cra. Because the cache is set
				// alongside, update_cra does not reformat this text.
				param_cra.Text = v.ToString("f2");
				cra = info.cra = v;
			}
		}

		// crn
		private void param_crn_LostFocus(object sender, RoutedEventArgs e)
		{
			change_crn();
		}
		private void param_crn_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_crn();
			}
		}
		/// <summary>
		/// Same checks as change_cra against info.CUR_MAX, for register CRN.
		/// </summary>
		private void change_crn()
		{
			float v;

			v = info.crn;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_crn.Text);
			}
			catch
			{
				v = info.crn;
				errMsg = "error crn, valid crn range is (0, " + info.CUR_MAX.ToString("f2") + ").";
			}
			finally
			{
				if ((v > info.CUR_MAX) || (v < 0f))
				{
					v = info.crn;
					errMsg = "wrong crn, valid crn range is (0, " + info.CUR_MAX.ToString("f2") + ").";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.crn != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: CRN;
					// Data: param_crn(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.CRN;
					data.data = new byte[4];

					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_crn.Text = v.ToString("f2");
				crn = info.crn = v;
			}
		}

		// crh
		private void param_crh_LostFocus(object sender, RoutedEventArgs e)
		{
			change_crh();
		}
		private void param_crh_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_crh();
			}
		}
		/// <summary>
		/// Same checks as change_cra against info.CUR_MAX, for register CRH.
		/// </summary>
		private void change_crh()
		{
			float v;

			v = info.crh;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_crh.Text);
			}
			catch
			{
				v = info.crh;
				errMsg = "error crh, valid crh range is (0, " + info.CUR_MAX.ToString("f2") + ").";
			}
			finally
			{
				if ((v > info.CUR_MAX) || (v < 0f))
				{
					v = info.crh;
					errMsg = "wrong crh, valid crh range is (0, " + info.CUR_MAX.ToString("f2") + ").";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.crh != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: CRH;
					// Data: param_crh(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.CRH;
					data.data = new byte[4];

					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_crh.Text = v.ToString("f2");
				crh = info.crh = v;
			}
		}

		/// <summary>
		/// The S1S2 register carries four one-byte indices in the order s1f, s1r, s2f, s2r. The
		/// changed slot takes the new selection and the other three come from the cache fields, so
		/// those caches must be current; update() keeps them equal to info. Example: with s1r 2,
		/// s2f 0 and s2r 1, a new s1f of 3 sends 03 02 00 01.
		/// </summary>
		private void param_s1f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SV;
			// Data: s1f,s1r,s2f,s2r;
			//

			uint cv = (uint)param_s1f.SelectedIndex;

			if (info != null)
			{
				if (info.s1f != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S1S2;
					data.data = new byte[4];
					// Each index is cast to byte, keeping only its low 8 bits.
					data.data[0] = (byte)cv;
					data.data[1] = (byte)s1r;
					data.data[2] = (byte)s2f;
					data.data[3] = (byte)s2r;
					info.sendCommand(data);
				}

				// Stored after sending so the cache still held the old neighbours while the frame
				// was built.
				s1f = info.s1f = cv;
			}
		}

		/// <summary>
		/// Same S1S2 frame with the new selection in byte 1.
		/// </summary>
		private void param_s1r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SV;
			// Data: s1f,s1r,s2f,s2r;
			//

			uint cv = (uint)param_s1r.SelectedIndex;

			if (info != null)
			{
				if (info.s1r != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S1S2;
					data.data = new byte[4];
					data.data[0] = (byte)s1f;
					data.data[1] = (byte)cv;
					data.data[2] = (byte)s2f;
					data.data[3] = (byte)s2r;
					info.sendCommand(data);
				}

				s1r = info.s1r = cv;
			}
		}

		/// <summary>
		/// Same S1S2 frame with the new selection in byte 2.
		/// </summary>
		private void param_s2f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SV;
			// Data: s1f,s1r,s2f,s2r;
			//

			uint cv = (uint)param_s2f.SelectedIndex;

			if (info != null)
			{
				if (info.s2f != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S1S2;
					data.data = new byte[4];
					data.data[0] = (byte)s1f;
					data.data[1] = (byte)s1r;
					data.data[2] = (byte)cv;
					data.data[3] = (byte)s2r;
					info.sendCommand(data);
				}

				s2f = info.s2f = cv;
			}
		}

		/// <summary>
		/// Same S1S2 frame with the new selection in byte 3.
		/// </summary>
		private void param_s2r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SV;
			// Data: s1f,s1r,s2f,s2r;
			//

			uint cv = (uint)param_s2r.SelectedIndex;

			if (info != null)
			{
				if (info.s2r != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S1S2;
					data.data = new byte[4];
					data.data[0] = (byte)s1f;
					data.data[1] = (byte)s1r;
					data.data[2] = (byte)s2f;
					data.data[3] = (byte)cv;
					info.sendCommand(data);
				}

				s2r = info.s2r = cv;
			}
		}


		/// <summary>
		/// S3S4 frame laid out as s3f, s3r, s4f, s4r, with the new value in byte 0 and the cached
		/// neighbours elsewhere.
		/// </summary>
		private void param_s3f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: NMOS;
			// Data: s3f,s3r,s4f,s4r;
			//

			uint cv = (uint)param_s3f.SelectedIndex;

			if (info != null)
			{
				if (info.s3f != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S3S4;
					data.data = new byte[4];
					data.data[0] = (byte)cv;
					data.data[1] = (byte)s3r;
					data.data[2] = (byte)s4f;
					data.data[3] = (byte)s4r;
					info.sendCommand(data);
				}

				s3f = info.s3f = cv;
			}
		}

		/// <summary>
		/// S3S4 frame with the new selection in byte 1.
		/// </summary>
		private void param_s3r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: NMOS;
			// Data: s3f,s3r,s4f,s4r;
			//

			uint cv = (uint)param_s3r.SelectedIndex;

			if (info != null)
			{
				if (info.s3r != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S3S4;
					data.data = new byte[4];
					data.data[0] = (byte)s3f;
					data.data[1] = (byte)cv;
					data.data[2] = (byte)s4f;
					data.data[3] = (byte)s4r;
					info.sendCommand(data);
				}

				s3r = info.s3r = cv;
			}
		}


		/// <summary>
		/// Sends the zero-mode index as four big-endian bytes, e.g. index 2 sends 00 00 00 02.
		/// </summary>
		private void param_zmd_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: ZMD;
			// Data: param_zmd(v);
			//

			uint cv = (uint)param_zmd.SelectedIndex;

			if (info != null)
			{
				if (info.zmd != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ZMD;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				zmd = info.zmd = cv;
			}
		}

		/// <summary>
		/// Four-byte index frame to OSV, same shape as param_zmd_SelectionChanged.
		/// </summary>
		private void param_osv_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: OSV;
			// Data: param_osv(v);
			//

			uint cv = (uint)param_osv.SelectedIndex;

			if (info != null)
			{
				if (info.osv != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.OSV;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				osv = info.osv = cv;
			}
		}

		/// <summary>
		/// Four-byte index frame to SNR, same shape as param_zmd_SelectionChanged.
		/// </summary>
		private void param_snr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SNR;
			// Data: param_snr(v);
			//

			uint cv = (uint)param_snr.SelectedIndex;

			if (info != null)
			{
				if (info.snr != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.SNR;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				snr = info.snr = cv;
			}
		}

		private void param_zsd_LostFocus(object sender, RoutedEventArgs e)
		{
			change_zsd();
		}
		private void param_zsd_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_zsd();
			}
		}
		/// <summary>
		/// Same flow as change_spd with inclusive bounds of ±192000, written back rounded to a
		/// whole number.
		/// </summary>
		private void change_zsd()
		{
			float v;
			v = info.zsd;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_zsd.Text);
			}
			catch
			{
				v = info.zsd;
				errMsg = "error zsd, valid zsd range is (-192000, 192000).";
			}
			finally
			{
				if ((v > 192000f) || (v < -192000f))
				{
					v = info.zsd;
					errMsg = "wrong zsd, valid zsd range is (-192000, 192000).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.zsd != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: ZSD;
					// Data: param_zsd(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ZSD;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_zsd.Text = v.ToString("f0");
				zsd = info.zsd = v;
			}
		}
		/// <summary>
		/// Integer counterpart of change_zsd. It parses with Int32.Parse, so an out-of-range string
		/// such as "9999999999" lands in the catch, and it sends val.uData after setting val.iData.
		/// </summary>
		private void change_zsp()
		{
			Int32 v;
			v = info.zsp;

			String errMsg = null;

			try
			{
				v = Int32.Parse(param_zsp.Text);
			}
			catch
			{
				v = info.zsp;
				errMsg = "error zsp, valid zsp range is (-2147483647, 2147483647).";
			}
			finally
			{
				// Int32.MinValue passes parsing but fails this lower bound and is reverted.
				if ((v > Int32.MaxValue) || (v < -2147483647))
				{
					v = info.zsp;
					errMsg = "wrong zsp, valid zsp range is (-2147483647, 2147483647).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.zsp != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: ZSP;
					// Data: param_zsp(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.iData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ZSP;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_zsp.Text = v.ToString("d");
				zsp = info.zsp = v;
			}
		}
		/// <summary>
		/// LostFocus and Return both route into change_zsp, as for the other text fields.
		/// </summary>
		private void param_zsp_LostFocus(object sender, RoutedEventArgs e)
		{
			change_zsp();
		}
		private void param_zsp_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_zsp();
			}
		}

		/// <summary>
		/// Accepts 0 through 8 inclusive, e.g. 8 is kept and 8.01 is reverted, then sends the float
		/// and writes it back with two decimals.
		/// </summary>
		private void change_zcr()
		{
			float v;
			v = info.zcr;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_zcr.Text);
			}
			catch
			{
				v = info.zcr;
				errMsg = "error zcr, valid zcr range is (0, 2.5A).";
			}
			finally
			{
				if ((v > 8f) || (v < 0f))
				{
					v = info.zcr;
					errMsg = "wrong zcr, valid zcr range is (0, 2.5).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.zcr != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: ZCR;
					// Data: param_zcr(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ZCR;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_zcr.Text = v.ToString("f2");
				zcr = info.zcr = v;
			}
		}
		private void param_zcr_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_zcr();
			}
		}
		private void param_zcr_LostFocus(object sender, RoutedEventArgs e)
		{
			change_zcr();
		}
		/// <summary>
		/// Accepts whole numbers 0 through 100 inclusive, e.g. 101 is reverted to info.sds. The
		/// value goes out through val.iData.
		/// </summary>
		private void change_sds()
		{
			Int32 v;
			v = info.sds;

			String errMsg = null;

			try
			{
				v = Int32.Parse(param_sds.Text);
			}
			catch
			{
				v = info.sds;
				errMsg = "error sds, valid sds range is (0, 100).";
			}
			finally
			{
				if ((v > 100) || (v < 0))
				{
					v = info.sds;
					errMsg = "wrong sds, valid sds range is (0, 100).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.sds != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: SDS;
					// Data: param_sds(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.iData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.SDS;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_sds.Text = v.ToString("d");
				sds = info.sds = v;
			}
		}
		private void param_sds_LostFocus(object sender, RoutedEventArgs e)
		{
			change_sds();
		}
		private void param_sds_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_sds();
			}
		}

		/// <summary>
		/// Four-byte index frame to PAE.
		/// </summary>
		private void param_pae_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: PAE;
			// Data: param_pae(v);
			//

			uint cv = (uint)param_pae.SelectedIndex;

			if (info != null)
			{
				if (info.pae != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.PAE;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				pae = info.pae = cv;
			}
		}

		/// <summary>
		/// Four-byte index frame to ZAR.
		/// </summary>
		private void param_zar_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: ZAR;
			// Data: param_zar(v);
			//

			uint cv = (uint)param_zar.SelectedIndex;

			if (info != null)
			{
				if (info.zar != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ZAR;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				zar = info.zar = cv;
			}
		}

		/******************************************************************************************************************
		 ** Demo CMD
		 *****************************************************************************************************************/
		internal void action_cmd_stop()
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: DEMO;
			// Data: stop(off);
			//

			CanData data = new CanData();

			// Demo commands use cw 3, address 16, and a sub-command in the first payload byte: 0
			// stop, 1 start, 2 clear, 16 add zero, 17 add speed, 18 add delay.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 16;
			data.data = new byte[1];
			data.data[0] = 0;
			info.sendCommand(data);
		}

		internal void action_cmd_start()
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: DEMO;
			// Data: run(on);
			//

			CanData data = new CanData();

			// Sub-command 1 in a one-byte payload.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 16;
			data.data = new byte[1];
			data.data[0] = 1;
			info.sendCommand(data);
		}

		internal void action_cmd_clear()
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: DEMO;
			// Data: clear;
			//

			CanData data = new CanData();

			// Sub-command 2. btn_demo_write_Click sends this before the list items.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 16;
			data.data = new byte[1];
			data.data[0] = 2;
			info.sendCommand(data);
		}

		internal void action_cmd_add_zero()
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: DEMO;
			// Data: add_zero;
			//

			CanData data = new CanData();

			// Sub-command 16 with no argument bytes.
			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 16;
			data.data = new byte[1];
			data.data[0] = 16;
			info.sendCommand(data);
		}

		/// <summary>
		/// Five bytes: sub-command 17, then the speed's four bytes from val.uData, most significant
		/// first.
		/// </summary>
		internal void action_cmd_add_speed(float spd)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: DEMO;
			// Data: add_speed;
			//

			CanData data = new CanData();
			garvetor_information.TokenValue val = new garvetor_information.TokenValue();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 16;
			data.data = new byte[5];
			data.data[0] = 17;

			val.fData = spd;
			data.data[1] = (byte)((val.uData >> 24) & 0xff);
			data.data[2] = (byte)((val.uData >> 16) & 0xff);
			data.data[3] = (byte)((val.uData >> 8) & 0xff);
			data.data[4] = (byte)((val.uData >> 0) & 0xff);

			info.sendCommand(data);
		}

		/// <summary>
		/// Five bytes: sub-command 18, then the delay from val.iData split through val.uData, most
		/// significant first.
		/// </summary>
		internal void action_cmd_add_delay(int time)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: DEMO;
			// Data: add_delay;
			//

			CanData data = new CanData();
			garvetor_information.TokenValue val = new garvetor_information.TokenValue();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 16;
			data.data = new byte[5];
			data.data[0] = 18;

			val.iData = time;
			data.data[1] = (byte)((val.uData >> 24) & 0xff);
			data.data[2] = (byte)((val.uData >> 16) & 0xff);
			data.data[3] = (byte)((val.uData >> 8) & 0xff);
			data.data[4] = (byte)((val.uData >> 0) & 0xff);

			info.sendCommand(data);
		}

		/// <summary>
		/// Uses address 17 rather than a sub-command byte. The eight bytes are the position in
		/// bytes 0..3 and the speed in bytes 4..7, each most significant first. val is reused for
		/// both fields, so the position bytes must be taken before fData is set.
		/// </summary>
		internal void action_cmd_add_position(int pos, float spd)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: DEMO position;
			// Data: add_position;
			//

			CanData data = new CanData();
			garvetor_information.TokenValue val = new garvetor_information.TokenValue();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 17;
			data.data = new byte[8];

			val.iData = pos;
			data.data[0] = (byte)((val.uData >> 24) & 0xff);
			data.data[1] = (byte)((val.uData >> 16) & 0xff);
			data.data[2] = (byte)((val.uData >> 8) & 0xff);
			data.data[3] = (byte)((val.uData >> 0) & 0xff);

			val.fData = spd;
			data.data[4] = (byte)((val.uData >> 24) & 0xff);
			data.data[5] = (byte)((val.uData >> 16) & 0xff);
			data.data[6] = (byte)((val.uData >> 8) & 0xff);
			data.data[7] = (byte)((val.uData >> 0) & 0xff);
			
			info.sendCommand(data);
		}

		/// <summary>
		/// Same eight-byte layout as action_cmd_add_position, sent to address 18.
		/// </summary>
		internal void action_cmd_add_rmv(int dis, float spd)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: DEMO rmv;
			// Data: add_rmv;
			//

			CanData data = new CanData();
			garvetor_information.TokenValue val = new garvetor_information.TokenValue();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 18;
			data.data = new byte[8];

			val.iData = dis;
			data.data[0] = (byte)((val.uData >> 24) & 0xff);
			data.data[1] = (byte)((val.uData >> 16) & 0xff);
			data.data[2] = (byte)((val.uData >> 8) & 0xff);
			data.data[3] = (byte)((val.uData >> 0) & 0xff);

			val.fData = spd;
			data.data[4] = (byte)((val.uData >> 24) & 0xff);
			data.data[5] = (byte)((val.uData >> 16) & 0xff);
			data.data[6] = (byte)((val.uData >> 8) & 0xff);
			data.data[7] = (byte)((val.uData >> 0) & 0xff);

			info.sendCommand(data);
		}

		/// <summary>
		/// Uploads the local list: a clear frame first, then one frame per item in list order.
		/// Example: [zero, spd 500, delay 100] sends clear, add zero, add speed 500 and add delay
		/// 100, four frames in all. An empty list sends only the clear.
		/// </summary>
		private void btn_demo_write_Click(object sender, RoutedEventArgs e)
		{
			action_cmd_clear();
			
			foreach(action_item_info item in action_items)
			{
				if (item.mode == garvetor_configurator.ACTION_MODE_ZERO)
				{
					action_cmd_add_zero();
				}
				else if (item.mode == garvetor_configurator.ACTION_MODE_SPD)
				{
					action_cmd_add_speed(item.fdata);
				}
				else if (item.mode == garvetor_configurator.ACTION_MODE_POS)
				{
					action_cmd_add_position(item.idata_a, item.fdata);
				}
				else if (item.mode == garvetor_configurator.ACTION_MODE_DELAY)
				{
					action_cmd_add_delay(item.idata_a);
				}
			}
		}

		/// <summary>
		/// Clears only the local list and its labels; no frame is sent.
		/// </summary>
		private void btn_demo_clear_Click(object sender, RoutedEventArgs e)
		{
			action_list.Children.Clear();
			action_items.Clear();
		}

		/// <summary>
		/// Sends demo start; it does not upload the list first.
		/// </summary>
		private void btn_demo_start_Click(object sender, RoutedEventArgs e)
		{

			action_cmd_start();
		}

		private void btn_demo_stop_Click(object sender, RoutedEventArgs e)
		{
			action_cmd_stop();
		}
		/// <summary>
		/// At 16 items a click does nothing and posts no message.
		/// </summary>
		private void btn_add_zero_Click(object sender, RoutedEventArgs e)
		{
			if (action_items.Count < 16)
			{
				action_item_info item = new action_item_info();
				item.mode = garvetor_configurator.ACTION_MODE_ZERO;
				action_items.Add(item);

				TextBlock textBlock = new TextBlock();
				textBlock.Text = "zero";

				action_list.Children.Add(textBlock);
			}
		}

		private void btn_add_speed_Click(object sender, RoutedEventArgs e)
		{
			if (action_items.Count < 16)
			{
				action_item_info item = new action_item_info();
				item.mode = garvetor_configurator.ACTION_MODE_SPD;
				// On a parse failure nothing is added and no label is created, so the list and the
				// panel stay aligned. The label reuses the raw text, e.g. "500.0" shows as "spd
				// 500.0".
				if (!Single.TryParse(action_speed.Text, out item.fdata))
				{
					garvetor_information.statusString = "error speed, invalid speed value.";
					garvetor_information.statusMode = 2;
					return;
				}
				action_items.Add(item);

				TextBlock textBlock = new TextBlock();
				textBlock.Text = "spd " + action_speed.Text;
				action_list.Children.Add(textBlock);
			}
		}

		private void btn_add_position_Click(object sender, RoutedEventArgs e)
		{
			if (action_items.Count < 16)
			{
				action_item_info item = new action_item_info();
				item.mode = garvetor_configurator.ACTION_MODE_POS;
				// Both boxes must parse. The position is checked first and, if it fails, the speed
				// box is not parsed at all.
				if (!Int32.TryParse(action_position_pos.Text, out item.idata_a) || !float.TryParse(action_position_spd.Text, out item.fdata))
				{
					garvetor_information.statusString = "error position, invalid position or speed value.";
					garvetor_information.statusMode = 2;
					return;
				}
				action_items.Add(item);

				TextBlock textBlock = new TextBlock();
				textBlock.Text = "pos " + action_position_pos.Text + " " + action_position_spd.Text;
				action_list.Children.Add(textBlock);
			}
		}

		private void btn_add_delay_Click(object sender, RoutedEventArgs e)
		{
			if (action_items.Count < 16)
			{
				action_item_info item = new action_item_info();
				item.mode = garvetor_configurator.ACTION_MODE_DELAY;
				// The delay must be a 32-bit integer; it is stored in idata_a and sent by
				// action_cmd_add_delay.
				if (!Int32.TryParse(action_delay.Text, out item.idata_a))
				{
					garvetor_information.statusString = "error delay, invalid delay value.";
					garvetor_information.statusMode = 2;
					return;
				}
				action_items.Add(item);

				TextBlock textBlock = new TextBlock();
				textBlock.Text = "delay " + action_delay.Text;

				action_list.Children.Add(textBlock);
			}
		}

		private void param_vol_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_vol();
			}
		}

		private void param_vol_LostFocus(object sender, RoutedEventArgs e)
		{
			change_vol();
		}
		/// <summary>
		/// Validates 10 to 100000 inclusive and stores the value in info.vol and the cache. No
		/// frame is sent here.
		/// </summary>
		private void change_vol()
		{
			Int32 v;
			v = info.vol;

			String errMsg = null;

			try
			{
				v = Int32.Parse(param_vol.Text);
			}
			catch
			{
				v = info.vol;
				errMsg = "error vol, valid vol range is (10, 100000).";
			}
			finally
			{
				if ((v > 100000) || (v < 10))
				{
					v = info.vol;
					errMsg = "wrong vol, valid vol range is (10, 100000).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				param_vol.Text = v.ToString("d");
				vol = info.vol = v;
			}
		}

		private void param_sps_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_sps();
			}
		}

		private void param_sps_LostFocus(object sender, RoutedEventArgs e)
		{
			change_sps();
		}
		/// <summary>
		/// Validates 3200 to 3200000 inclusive and stores the value in info.sps and the cache. No
		/// frame is sent here.
		/// </summary>
		private void change_sps()
		{
			Int32 v;
			v = info.sps;

			String errMsg = null;

			try
			{
				v = Int32.Parse(param_sps.Text);
			}
			catch
			{
				v = info.sps;
				errMsg = "error sps, valid sps range is (3200, 3200000).";
			}
			finally
			{
				if ((v > 3200000) || (v < 3200))
				{
					v = info.sps;
					errMsg = "wrong sps, valid sps range is (3200, 3200000).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				param_sps.Text = v.ToString("d");
				sps = info.sps = v;
			}
		}

		/// <summary>
		/// Address 8 with two bytes: the zero-based output index (s1 is 0, up to s6 as 5) and the
		/// state, 1 when checked and 0 when unchecked. update_s1 enables this box only while s1 is
		/// 1.
		/// </summary>
		private void chkbox_s1_Checked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x00;
			data.data[1] = 0x01;
			info.sendCommand(data);
		}

		/// <summary>
		/// Output index 1, state 1.
		/// </summary>
		private void chkbox_s2_Checked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x01;
			data.data[1] = 0x01;
			info.sendCommand(data);
		}

		private void chkbox_s3_Checked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x02;
			data.data[1] = 0x01;
			info.sendCommand(data);
		}

		private void chkbox_s4_Checked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x03;
			data.data[1] = 0x01;
			info.sendCommand(data);
		}

		private void chkbox_s5_Checked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x04;
			data.data[1] = 0x01;
			info.sendCommand(data);
		}

		private void chkbox_s6_Checked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x05;
			data.data[1] = 0x01;
			info.sendCommand(data);
		}

		/// <summary>
		/// Same frame as chkbox_s1_Checked with the state byte 0.
		/// </summary>
		private void chkbox_s1_Unchecked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x00;
			data.data[1] = 0x00;
			info.sendCommand(data);
		}

		private void chkbox_s2_Unchecked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x01;
			data.data[1] = 0x00;
			info.sendCommand(data);
		}

		private void chkbox_s3_Unchecked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x02;
			data.data[1] = 0x00;
			info.sendCommand(data);
		}

		private void chkbox_s4_Unchecked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x03;
			data.data[1] = 0x00;
			info.sendCommand(data);
		}

		private void chkbox_s5_Unchecked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x04;
			data.data[1] = 0x00;
			info.sendCommand(data);
		}

		private void chkbox_s6_Unchecked(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 8;
			data.data = new byte[2];
			data.data[0] = 0x05;
			data.data[1] = 0x00;
			info.sendCommand(data);
		}

		/// <summary>
		/// Packs the low bit of all six s values into one byte: s6 goes in bit 5 down to s1 in bit
		/// 0, with the new selection in place of s1. Bytes 0..2 are zero. Example: s3 1, the others
		/// 0 and a new s1 of 1 gives 0b000101, i.e. 0x05.
		/// </summary>
		private void param_s1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SIS;
			// Data: s1,s2,s3,s4,s5,s6;
			//
			uint cv = (uint)param_s1.SelectedIndex;

			if (info != null)
			{
				if (info.s1 != cv)
				{
					CanData data = new CanData();
					byte tmp = 0;

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.SPS;
					data.data = new byte[4];
					// The byte is built from the top bit down: each step shifts left one place and
					// adds the next lower output's bit.
					tmp = (byte)(s6 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s5 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s4 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s3 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s2 & 0x01);

					tmp <<= 1;
					// Only the low bit of each index counts, so an index of 2 contributes 0.
					tmp += (byte)(cv & 0x01);

					data.data[0] = 0x00;
					data.data[1] = 0x00;
					data.data[2] = 0x00;
					data.data[3] = tmp;
					info.sendCommand(data);
				}

				s1 = info.s1 = cv;
			}
		}

		/// <summary>
		/// Same packing with the new value in bit 1. Trace: s1 1, s3 1, others 0 and a new s2 of 1
		/// gives 0, 0, 0, 1, then 11, then 111, i.e. 0x07.
		/// </summary>
		private void param_s2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SIS;
			// Data: s1,s2,s3,s4,s5,s6;
			//
			uint cv = (uint)param_s2.SelectedIndex;

			if (info != null)
			{
				if (info.s2 != cv)
				{
					CanData data = new CanData();
					byte tmp = 0;

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.SPS;
					data.data = new byte[4];
					tmp = (byte)(s6 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s5 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s4 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s3 & 0x01);

					tmp <<= 1;
					tmp += (byte)(cv & 0x01);

					tmp <<= 1;
					tmp += (byte)(s1 & 0x01);

					data.data[0] = 0x00;
					data.data[1] = 0x00;
					data.data[2] = 0x00;
					data.data[3] = tmp;

					info.sendCommand(data);
				}

				s2 = info.s2 = cv;
			}
		}

		/// <summary>
		/// Same packing with the new value in bit 2.
		/// </summary>
		private void param_s3_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SIS;
			// Data: s1,s2,s3,s4,s5,s6;
			//
			uint cv = (uint)param_s3.SelectedIndex;

			if (info != null)
			{
				if (info.s3 != cv)
				{
					CanData data = new CanData();
					byte tmp = 0;

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.SPS;
					data.data = new byte[4];
					tmp = (byte)(s6 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s5 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s4 & 0x01);

					tmp <<= 1;
					tmp += (byte)(cv & 0x01);

					tmp <<= 1;
					tmp += (byte)(s2 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s1 & 0x01);

					data.data[0] = 0x00;
					data.data[1] = 0x00;
					data.data[2] = 0x00;
					data.data[3] = tmp;
					
					info.sendCommand(data);
				}

				s3 = info.s3 = cv;
			}
		}

		/// <summary>
		/// Same packing with the new value in bit 3.
		/// </summary>
		private void param_s4_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SIS;
			// Data: s1,s2,s3,s4,s5,s6;
			//
			uint cv = (uint)param_s4.SelectedIndex;

			if (info != null)
			{
				if (info.s4 != cv)
				{
					CanData data = new CanData();
					byte tmp = 0;

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.SPS;
					data.data = new byte[4];
					tmp = (byte)(s6 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s5 & 0x01);

					tmp <<= 1;
					tmp += (byte)(cv & 0x01);

					tmp <<= 1;
					tmp += (byte)(s3 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s2 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s1 & 0x01);

					data.data[0] = 0x00;
					data.data[1] = 0x00;
					data.data[2] = 0x00;
					data.data[3] = tmp;
					info.sendCommand(data);
				}

				s4 = info.s4 = cv;
			}
		}

		/// <summary>
		/// Same packing with the new value in bit 4.
		/// </summary>
		private void param_s5_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SIS;
			// Data: s1,s2,s3,s4,s5,s6;
			//
			uint cv = (uint)param_s5.SelectedIndex;

			if (info != null)
			{
				if (info.s5 != cv)
				{
					CanData data = new CanData();
					byte tmp = 0;

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.SPS;
					data.data = new byte[4];
					tmp = (byte)(s6 & 0x01);

					tmp <<= 1;
					tmp += (byte)(cv & 0x01);

					tmp <<= 1;
					tmp += (byte)(s4 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s3 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s2 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s1 & 0x01);

					data.data[0] = 0x00;
					data.data[1] = 0x00;
					data.data[2] = 0x00;
					data.data[3] = tmp;

					info.sendCommand(data);
				}

				s5 = info.s5 = cv;
			}
		}

		/// <summary>
		/// Same packing with the new value in bit 5, which is placed first and ends up highest
		/// after five shifts.
		/// </summary>
		private void param_s6_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: SIS;
			// Data: s1,s2,s3,s4,s5,s6;
			//
			uint cv = (uint)param_s6.SelectedIndex;

			if (info != null)
			{
				if (info.s6 != cv)
				{
					CanData data = new CanData();
					byte tmp = 0;

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.SPS;
					data.data = new byte[4];

					tmp = (byte)(cv & 0x01);

					tmp <<= 1;
					tmp += (byte)(s5 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s4 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s3 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s2 & 0x01);

					tmp <<= 1;
					tmp += (byte)(s1 & 0x01);

					data.data[0] = 0x00;
					data.data[1] = 0x00;
					data.data[2] = 0x00;
					data.data[3] = tmp;

					info.sendCommand(data);
				}

				s6 = info.s6 = cv;
			}
		}

		/// <summary>
		/// S3S4 frame with the new selection in byte 2.
		/// </summary>
		private void param_s4f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: NMOS;
			// Data: s3f,s3r,s4f,s4r;
			//

			uint cv = (uint)param_s4f.SelectedIndex;

			if (info != null)
			{
				if (info.s4f != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S3S4;
					data.data = new byte[4];
					data.data[0] = (byte)s3f;
					data.data[1] = (byte)s3r;
					data.data[2] = (byte)cv;
					data.data[3] = (byte)s4r;
					info.sendCommand(data);
				}

				s4f = info.s4f = cv;
			}
		}

		/// <summary>
		/// S3S4 frame with the new selection in byte 3.
		/// </summary>
		private void param_s4r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: NMOS;
			// Data: s3f,s3r,s4f,s4r;
			//

			uint cv = (uint)param_s4r.SelectedIndex;

			if (info != null)
			{
				if (info.s4r != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S3S4;
					data.data = new byte[4];
					data.data[0] = (byte)s3f;
					data.data[1] = (byte)s3r;
					data.data[2] = (byte)s4f;
					data.data[3] = (byte)cv;
					info.sendCommand(data);
				}

				s4r = info.s4r = cv;
			}
		}

		/// <summary>
		/// S5S6 frame laid out as s5f, s5r, s6f, s6r, with the new value in byte 0.
		/// </summary>
		private void param_s5f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: DMOS;
			// Data: s5f,s5r,s6f,s6r;
			//

			uint cv = (uint)param_s5f.SelectedIndex;

			if (info != null)
			{
				if (info.s5f != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S5S6;
					data.data = new byte[4];
					data.data[0] = (byte)cv;
					data.data[1] = (byte)s5r;
					data.data[2] = (byte)s6f;
					data.data[3] = (byte)s6r;
					info.sendCommand(data);
				}

				s5f = info.s5f = cv;
			}
		}

		/// <summary>
		/// S5S6 frame with the new selection in byte 1.
		/// </summary>
		private void param_s5r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: DMOS;
			// Data: s5f,s5r,s6f,s6r;
			//

			uint cv = (uint)param_s5r.SelectedIndex;

			if (info != null)
			{
				if (info.s5r != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S5S6;
					data.data = new byte[4];
					data.data[0] = (byte)s5f;
					data.data[1] = (byte)cv;
					data.data[2] = (byte)s6f;
					data.data[3] = (byte)s6r;
					info.sendCommand(data);
				}

				s5r = info.s5r = cv;
			}
		}

		/// <summary>
		/// S5S6 frame with the new selection in byte 2.
		/// </summary>
		private void param_s6f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: DMOS;
			// Data: s5f,s5r,s6f,s6r;
			//

			uint cv = (uint)param_s6f.SelectedIndex;

			if (info != null)
			{
				if (info.s6f != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S5S6;
					data.data = new byte[4];
					data.data[0] = (byte)s5f;
					data.data[1] = (byte)s5r;
					data.data[2] = (byte)cv;
					data.data[3] = (byte)s6r;
					info.sendCommand(data);
				}

				s6f = info.s6f = cv;
			}
		}

		/// <summary>
		/// S5S6 frame with the new selection in byte 3.
		/// </summary>
		private void param_s6r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: DMOS;
			// Data: s5f,s5r,s6f,s6r;
			//

			uint cv = (uint)param_s6r.SelectedIndex;

			if (info != null)
			{
				if (info.s6r != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.S5S6;
					data.data = new byte[4];
					data.data[0] = (byte)s5f;
					data.data[1] = (byte)s5r;
					data.data[2] = (byte)s6f;
					data.data[3] = (byte)cv;
					info.sendCommand(data);
				}

				s6r = info.s6r = cv;
			}
		}

		/// <summary>
		/// MSRV frame laid out as msr, msv, psr, psv, one byte each. The new msr is in byte 0 and
		/// the others come from the caches. Example: msv 1, psr 0, psv 2 and a new msr of 3 send 03
		/// 01 00 02.
		/// </summary>
		private void param_msr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: MDEF;
			// Data: msr,msv,psr,psv;
			//

			uint cv = (uint)param_msr.SelectedIndex;

			if (info != null)
			{
				if (info.msr != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.MSRV;
					data.data = new byte[4];
					data.data[0] = (byte)cv;
					data.data[1] = (byte)msv;
					data.data[2] = (byte)psr;
					data.data[3] = (byte)psv;
					info.sendCommand(data);
				}

				msr = info.msr = cv;
			}
		}

		/// <summary>
		/// MSRV frame with the new selection in byte 1.
		/// </summary>
		private void param_msv_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: MDEF;
			// Data: msr,msv,psr,psv;
			//

			uint cv = (uint)param_msv.SelectedIndex;

			if (info != null)
			{
				if (info.msv != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.MSRV;
					data.data = new byte[4];
					data.data[0] = (byte)msr;
					data.data[1] = (byte)cv;
					data.data[2] = (byte)psr;
					data.data[3] = (byte)psv;
					info.sendCommand(data);
				}

				msv = info.msv = cv;
			}
		}

		/// <summary>
		/// MSRV frame with the new selection in byte 2.
		/// </summary>
		private void param_psr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: MDEF;
			// Data: msr,msv,psr,psv;
			//

			uint cv = (uint)param_psr.SelectedIndex;

			if (info != null)
			{
				if (info.psr != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.MSRV;
					data.data = new byte[4];
					data.data[0] = (byte)msr;
					data.data[1] = (byte)msv;
					data.data[2] = (byte)cv;
					data.data[3] = (byte)psv;
					info.sendCommand(data);
				}

				psr = info.psr = cv;
			}
		}

		/// <summary>
		/// MSRV frame with the new selection in byte 3.
		/// </summary>
		private void param_psv_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: MDEF;
			// Data: msr,msv,psr,psv;
			//

			uint cv = (uint)param_psv.SelectedIndex;

			if (info != null)
			{
				if (info.psv != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.MSRV;
					data.data = new byte[4];
					data.data[0] = (byte)msr;
					data.data[1] = (byte)msv;
					data.data[2] = (byte)psr;
					data.data[3] = (byte)cv;
					info.sendCommand(data);
				}

				psv = info.psv = cv;
			}
		}

		/// <summary>
		/// Same as btn_pos_Click but with code 11, reading the same target box. A parse failure
		/// again ends silently in the empty catch.
		/// </summary>
		private void btn_rmv_Click(object sender, RoutedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: rmv;
			// Data: target_position;
			//
			try
			{
				garvetor_information.TokenValue val = new garvetor_information.TokenValue();
				val.iData = Int32.Parse(ctrl_target_pos.Text);

				CanData data = new CanData();

				data.target_id = info.Cid;
				data.source_id = 0;
				data.cw = 3;
				data.addr_cmd = 11;
				data.data = new byte[4];
				data.data[0] = (byte)((val.uData >> 24) & 0xff);
				data.data[1] = (byte)((val.uData >> 16) & 0xff);
				data.data[2] = (byte)((val.uData >> 8) & 0xff);
				data.data[3] = (byte)((val.uData >> 0) & 0xff);
				info.sendCommand(data);
			}
			catch
			{ }
		}

		/// <summary>
		/// Code 29 with a single zero byte; the button is shown only for BLDC and _5PHASE_.
		/// </summary>
		private void btn_eclr_Click(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 29;
			data.data = new byte[1];
			data.data[0] = 0;
			info.sendCommand(data);

		}

		/// <summary>
		/// Four-byte index frame to EMOD.
		/// </summary>
		private void param_emod_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: 32;
			// Data: param_emod(v);
			//

			uint cv = (uint)param_emod.SelectedIndex;

			if (info != null)
			{
				if (info.emod != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.EMOD;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				emod = info.emod = cv;
			}
		}
		/// <summary>
		/// Return and focus loss both commit through change_elns.
		/// </summary>
		private void param_elns_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_elns();
			}
		}
		private void param_elns_LostFocus(object sender, RoutedEventArgs e)
		{
			change_elns();
		}
		/// <summary>
		/// Unsigned parse: a negative entry such as "-5" throws OverflowException and falls back to
		/// info.elns through the catch. The range check then keeps 10 to 10000 inclusive, e.g. 9 is
		/// reverted.
		/// </summary>
		private void change_elns()
		{
			uint v;
			v = info.elns;

			String errMsg = null;

			try
			{
				v = UInt32.Parse(param_elns.Text);
			}
			catch
			{
				v = info.elns;
				errMsg = "invalid value, valid value range is (10, 10000).";
			}
			finally
			{
				if (v > 10000 || v < 10)
				{
					v = info.elns;
					errMsg = "invalid value, valid value range is (10, 10000).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.elns != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: 33;
					// Data: param_elns(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					// The unsigned value goes straight into val.uData, so the payload is v itself,
					// e.g. 1000 sends 00 00 03 E8.
					val.uData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ELNS;
					data.data = new byte[4];

					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_elns.Text = v.ToString("d");
				elns = info.elns = v;
			}
		}

		private void param_estp_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_estp();
			}
		}
		private void param_estp_LostFocus(object sender, RoutedEventArgs e)
		{
			change_estp();
		}
		/// <summary>
		/// Same flow and 10 to 10000 range as change_elns, for register ESTP.
		/// </summary>
		private void change_estp()
		{
			uint v;
			v = info.estp;

			String errMsg = null;

			try
			{
				v = UInt32.Parse(param_estp.Text);
			}
			catch
			{
				v = info.estp;
				errMsg = "invalid value, valid value range is (10, 10000).";
			}
			finally
			{
				if (v > 10000 || v < 10)
				{
					v = info.estp;
					errMsg = "invalid value, valid value range is (10, 10000).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.estp != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: 34;
					// Data: param_estp(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.uData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ESTP;
					data.data = new byte[4];

					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_estp.Text = v.ToString("d");
				estp = info.estp = v;
			}
		}

		private void param_erty_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_erty();
			}
		}
		private void param_erty_LostFocus(object sender, RoutedEventArgs e)
		{
			change_erty();
		}
		/// <summary>
		/// Unsigned parse with an upper bound of 100 inclusive, e.g. 100 is kept and 101 is
		/// reverted.
		/// </summary>
		private void change_erty()
		{
			uint v;
			v = info.erty;

			String errMsg = null;

			try
			{
				v = UInt32.Parse(param_erty.Text);
			}
			catch
			{
				v = info.erty;
				errMsg = "invalid value, valid value range is (0, 100).";
			}
			finally
			{
				if (v > 100 || v < 0)
				{
					v = info.erty;
					errMsg = "invalid value, valid value range is (0, 100).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.erty != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: 35;
					// Data: param_erty(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.uData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ERTY;
					data.data = new byte[4];

					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_erty.Text = v.ToString("d");
				erty = info.erty = v;
			}
		}

		private void param_ez_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_ez();
			}
		}
		private void param_ez_LostFocus(object sender, RoutedEventArgs e)
		{
			change_ez();
		}
		/// <summary>
		/// Same flow and 0 to 100 range as change_erty, for register EZ.
		/// </summary>
		private void change_ez()
		{
			uint v;
			v = info.ez;

			String errMsg = null;

			try
			{
				v = UInt32.Parse(param_ez.Text);
			}
			catch
			{
				v = info.ez;
				errMsg = "invalid value, valid value range is (0, 100).";
			}
			finally
			{
				if (v > 100 || v < 0)
				{
					v = info.ez;
					errMsg = "invalid value, valid value range is (0, 100).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.ez != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: 37;
					// Data: param_ez(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.uData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.EZ;
					data.data = new byte[4];

					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_ez.Text = v.ToString("d");
				ez = info.ez = v;
			}
		}

		/// <summary>
		/// Four-byte index frame to EDIR.
		/// </summary>
		private void param_edir_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: 36;
			// Data: param_edir(v);
			//

			uint cv = (uint)param_edir.SelectedIndex;

			if (info != null)
			{
				if (info.edir != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.EDIR;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				edir = info.edir = cv;
			}
		}

		/// <summary>
		/// Four-byte index frame to EWR.
		/// </summary>
		private void param_ewr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: 38;
			// Data: param_ewr(v);
			//

			uint cv = (uint)param_ewr.SelectedIndex;

			if (info != null)
			{
				if (info.ewr != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.EWR;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				ewr = info.ewr = cv;
			}
		}

		private void param_eratio_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_eratio();
			}
		}
		private void param_eratio_LostFocus(object sender, RoutedEventArgs e)
		{
			change_eratio();
		}
		/// <summary>
		/// Any positive number is accepted, with no upper bound. Zero or a negative value is
		/// reverted to info.eratio.
		/// </summary>
		private void change_eratio()
		{
			float v;
			v = info.eratio;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_eratio.Text);
			}
			catch
			{
				v = info.eratio;
				errMsg = "error eratio value.";
			}
			finally
			{
				if (v <= 0)
				{
					v = info.eratio;
					errMsg = "wrong eratio value.";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.eratio != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: 39;
					// Data: param_eratio(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ERATIO;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_eratio.Text = v.ToString("f2");
				eratio = info.eratio = v;
			}
		}

		private void param_esds_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_esds();
			}
		}
		private void param_esds_LostFocus(object sender, RoutedEventArgs e)
		{
			change_esds();
		}
		/// <summary>
		/// Accepts 0.1 to 0.9 inclusive, e.g. 0.95 and 0.05 are reverted to info.esds. The kept
		/// value is sent as a float and shown with two decimals.
		/// </summary>
		private void change_esds()
		{
			float v;
			v = info.esds;

			String errMsg = null;

			try
			{
				v = Single.Parse(param_esds.Text);
			}
			catch
			{
				v = info.esds;
				errMsg = "error esds value, (0.1 - 0.9)";
			}
			finally
			{
				if (v < 0.1f || v > 0.9f)
				{
					v = info.esds;
					errMsg = "wrong esds value, (0.1 - 0.9)";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.esds != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: 40;
					// Data: param_esds(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.fData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.ESDS;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_esds.Text = v.ToString("f2");
				esds = info.esds = v;
			}
		}

		private void param_s1f_QueryCursor(object sender, QueryCursorEventArgs e)
		{

		}

		/// <summary>
		/// Four-byte index frame to DMD.
		/// </summary>
		private void param_dmd_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: DMD;
			// Data: param_dmd(v);
			//

			uint cv = (uint)param_dmd.SelectedIndex;

			if (info != null)
			{
				if (info.dmd != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.DMD;
					data.data = new byte[4];
					data.data[0] = (byte)((cv >> 24) & 0xff);
					data.data[1] = (byte)((cv >> 16) & 0xff);
					data.data[2] = (byte)((cv >> 8) & 0xff);
					data.data[3] = (byte)((cv >> 0) & 0xff);
					info.sendCommand(data);
				}

				dmd = info.dmd = cv;
			}
		}

		private void param_dar_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_dar();
			}
		}
		private void param_dar_LostFocus(object sender, RoutedEventArgs e)
		{
			change_dar();
		}
		/// <summary>
		/// Unsigned, 0 to 60 inclusive, e.g. 61 is reverted. It is sent through val.uData
		/// unchanged.
		/// </summary>
		private void change_dar()
		{
			uint v;
			v = info.dar;

			String errMsg = null;

			try
			{
				v = UInt32.Parse(param_dar.Text);
			}
			catch
			{
				v = info.dar;
				errMsg = "error dar, valid dar range is (0, 60).";
			}
			finally
			{
				if (v > 60 || v < 0)
				{
					v = info.dar;
					errMsg = "wrong dar, valid dar range is (0, 60).";
				}

				if (errMsg != null)
				{
					garvetor_information.statusString = errMsg;
					garvetor_information.statusMode = 2;
				}

				if (info.dar != v)
				{
					//
					// Target-ID: info.cid;
					// Source-ID: master;
					// Command-word: configuring;
					// Address-Command: DAR;
					// Data: param_dar(v);
					//

					garvetor_information.TokenValue val = new garvetor_information.TokenValue();
					val.uData = v;

					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = (byte)CAN_REGISTER.DAR;
					data.data = new byte[4];
					data.data[0] = (byte)((val.uData >> 24) & 0xff);
					data.data[1] = (byte)((val.uData >> 16) & 0xff);
					data.data[2] = (byte)((val.uData >> 8) & 0xff);
					data.data[3] = (byte)((val.uData >> 0) & 0xff);
					info.sendCommand(data);
				}

				param_dar.Text = v.ToString("d");
				dar = info.dar = v;
			}
		}

		/// <summary>
		/// Code 7 with no payload. The button is enabled only while info.isCfg is true, through
		/// update_cfg_res.
		/// </summary>
		private void btn_sav_Click(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 0x07;	//USER_DATA_SAVE;
			data.data = null;
			info.sendCommand(data);
		}

		/// <summary>
		/// Code 30 with the two payload bytes 0 and 3.
		/// </summary>
		private void btn_sts_Click(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 30;
			data.data = new byte[2];
			data.data[0] = 0;
			data.data[1] = 3;
			info.sendCommand(data);
		}

		/// <summary>
		/// Code 31 with the two payload bytes 0 and 60.
		/// </summary>
		private void btn_cfg_Click(object sender, RoutedEventArgs e)
		{
			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 31;
			data.data = new byte[2];
			data.data[0] = 0;
			data.data[1] = 60;
			info.sendCommand(data);
		}


		/// <summary>
		/// Unlike the other selectors, the payload is not the index. The index picks one of 21
		/// table entries, and that entry is sent to addr_cmd 1, split into four bytes most
		/// significant first. info.bdr and the cache keep the index itself, which is what
		/// update_bdr compares.
		/// </summary>
		private void param_bdr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: configuring;
			// Address-Command: BDR;
			// Data: param_bdr(v);
			//

			uint cv = (uint)param_bdr.SelectedIndex;
			// The lookup runs before the info check. A missing selection (-1) becomes uint
			// 4294967295 and casts back to int -1, which is outside the array and throws, so the
			// control needs a selection between 0 and 20.
			uint va = new uint[]{1843506, 1474866, 1229106, 921906, 737586, 368995, 491826, 307539, 
				307523, 368946, 295218, 246066, 184626, 147762, 123186, 61779, 74034, 37219, 33107, 24931, 37170}[(int)cv];

			if (info != null)
			{
				// Comparing indices means a programmatic selection from update_bdr, where info
				// already holds the index, sends no frame.
				if (info.bdr != cv)
				{
					CanData data = new CanData();

					data.target_id = info.Cid;
					data.source_id = 0;
					data.cw = 2;
					data.addr_cmd = 1;
					data.data = new byte[4];

					data.data[0] = (byte)((va >> 24) & 0xff);
					data.data[1] = (byte)((va >> 16) & 0xff);
					data.data[2] = (byte)((va >> 8) & 0xff);
					data.data[3] = (byte)((va >> 0) & 0xff);
					info.sendCommand(data);
				}

				bdr = info.bdr = cv;
			}
		}

		private void param_bdr_KeyDown(object sender, KeyEventArgs e)
		{
		}

		private void shake_cmd(byte cmd, byte[] data)
		{
		}

		/// <summary>
		/// Shake frames use cw 3, address 27, and a sub-command in byte 0: 16 start position, 17
		/// end position, 18 frequency. Each is followed by four argument bytes, most significant
		/// first.
		/// </summary>
		private void shake_cfg_spos(int pos)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: SHAKE;
			// Data: SHAKE_CFG_POS1;
			//

			CanData data = new CanData();
			garvetor_information.TokenValue val = new garvetor_information.TokenValue();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 27;
			data.data = new byte[5];
			data.data[0] = 16;

			val.iData = pos;
			data.data[1] = (byte)((val.uData >> 24) & 0xff);
			data.data[2] = (byte)((val.uData >> 16) & 0xff);
			data.data[3] = (byte)((val.uData >> 8) & 0xff);
			data.data[4] = (byte)((val.uData >> 0) & 0xff);

			info.sendCommand(data);
		}
		/// <summary>
		/// Sub-command 17 with the end position.
		/// </summary>
		private void shake_cfg_epos(int pos)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: SHAKE;
			// Data: SHAKE_CFG_POS2;
			//

			CanData data = new CanData();
			garvetor_information.TokenValue val = new garvetor_information.TokenValue();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 27;
			data.data = new byte[5];
			data.data[0] = 17;

			val.iData = pos;
			data.data[1] = (byte)((val.uData >> 24) & 0xff);
			data.data[2] = (byte)((val.uData >> 16) & 0xff);
			data.data[3] = (byte)((val.uData >> 8) & 0xff);
			data.data[4] = (byte)((val.uData >> 0) & 0xff);

			info.sendCommand(data);
		}
		/// <summary>
		/// Sub-command 18 with the frequency as a float through val.fData.
		/// </summary>
		private void shake_cfg_freq(float freq)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: SHAKE;
			// Data: SHAKE_CFG_FREQ;
			//

			CanData data = new CanData();
			garvetor_information.TokenValue val = new garvetor_information.TokenValue();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 27;
			data.data = new byte[5];
			data.data[0] = 18;

			val.fData = freq;
			data.data[1] = (byte)((val.uData >> 24) & 0xff);
			data.data[2] = (byte)((val.uData >> 16) & 0xff);
			data.data[3] = (byte)((val.uData >> 8) & 0xff);
			data.data[4] = (byte)((val.uData >> 0) & 0xff);

			info.sendCommand(data);
		}
		/// <summary>
		/// cmd 0 sends only the command byte. Any cmd above 0 appends ctime as four bytes, most
		/// significant first. The cycle and time buttons pass 1 and 2 with the cycles box value,
		/// and the stop button passes 0.
		/// </summary>
		private void shake_cmd(byte cmd, int ctime)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: SHAKE;
			// Data: cmd;
			//

			CanData data = new CanData();
			garvetor_information.TokenValue val = new garvetor_information.TokenValue();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 27;
			// The array length and the fill below test cmd the same way (0 versus above 0), so a
			// one-byte array is never indexed past 0.
			if (cmd == 0)
			{
				data.data = new byte[1];
			}
			else
			{
				data.data = new byte[5];
			}
			data.data[0] = cmd;

			val.iData = ctime;

			if (cmd > 0)
			{
				data.data[1] = (byte)((val.uData >> 24) & 0xff);
				data.data[2] = (byte)((val.uData >> 16) & 0xff);
				data.data[3] = (byte)((val.uData >> 8) & 0xff);
				data.data[4] = (byte)((val.uData >> 0) & 0xff);
			}

			info.sendCommand(data);
		}
		/// <summary>
		/// Parses all four boxes before sending anything, so a bad field sends no frame and posts
		/// the message. It then sends start position, end position, frequency and finally the start
		/// command, in that order.
		/// </summary>
		private void shake_start(byte cmd)
		{
			int spos, epos, cycles;
			float freq;
			if (!Int32.TryParse(tbox_spos.Text, out spos) || !Int32.TryParse(tbox_epos.Text, out epos)
				|| !Single.TryParse(tbox_freq.Text, out freq) || !Int32.TryParse(tbox_cycles_time.Text, out cycles))
			{
				garvetor_information.statusString = "error shake, invalid position, frequency or cycles value.";
				garvetor_information.statusMode = 2;
				return;
			}

			shake_cfg_spos(spos);
			shake_cfg_epos(epos);
			shake_cfg_freq(freq);
			shake_cmd(cmd, cycles);
		}

		/// <summary>
		/// Starts shaking with command 1; the cycles box value goes out as the count.
		/// </summary>
		private void btn_shake_cycels_Click(object sender, RoutedEventArgs e)
		{
			shake_start(1);
		}

		/// <summary>
		/// Starts shaking with command 2, reusing the same cycles box value.
		/// </summary>
		private void btn_shake_time_Click(object sender, RoutedEventArgs e)
		{
			shake_start(2);
		}

		/// <summary>
		/// Stop uses command 0, so only the one command byte is sent.
		/// </summary>
		private void btn_shake_stop_Click(object sender, RoutedEventArgs e)
		{
			shake_cmd(0, 0);
		}

		/// <summary>
		/// Code 0x0e with two bytes: the output index (0 to 2) and the drive level.
		/// </summary>
		private void nmos(byte id, byte dr)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: nmos;
			// Data: N/A;
			//

			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 0x0e;		// nmos
			data.data = new byte[2];
			data.data[0] = id;
			data.data[1] = dr;
			info.sendCommand(data);
		}

		/// <summary>
		/// Code 0x0d with the same two-byte layout as nmos.
		/// </summary>
		private void sv(byte id, byte dr)
		{
			//
			// Target-ID: info.cid;
			// Source-ID: master;
			// Command-word: control command;
			// Address-Command: 13;
			// Data: N/A;
			//

			CanData data = new CanData();

			data.target_id = info.Cid;
			data.source_id = 0;
			data.cw = 3;
			data.addr_cmd = 0x0d;        // sv
			data.data = new byte[2];
			data.data[0] = id;
			data.data[1] = dr;
			info.sendCommand(data);
		}

		/// <summary>
		/// Byte.TryParse accepts 0 to 255. "256", "-1" or an empty box fail, post the message with
		/// statusMode 2, and return false, so the caller sends nothing.
		/// </summary>
		private bool drive_level(String text, out byte driveLevel)
		{
			if (Byte.TryParse(text, out driveLevel))
				return true;

			garvetor_information.statusString = "error drive level, valid drive level range is (0, 255).";
			garvetor_information.statusMode = 2;
			return false;
		}

		/// <summary>
		/// Each group's two buttons read the same value box: group 1 uses index 0, group 2 index 1,
		/// group 3 index 2.
		/// </summary>
		private void btn_nmos1_Click(object sender, RoutedEventArgs e)
		{
			byte driveLevel;
			if (drive_level(nmos1_value.Text, out driveLevel))
				nmos(0x00, driveLevel);
		}

		/// <summary>
		/// Same level box as btn_nmos1, sent through sv instead.
		/// </summary>
		private void btn_sv1_Click(object sender, RoutedEventArgs e)
		{
			byte driveLevel;
			if (drive_level(nmos1_value.Text, out driveLevel))
				sv(0x00, driveLevel);
		}

		/// <summary>
		/// Group 2, index 1, through nmos.
		/// </summary>
		private void btn_nmos2_Click(object sender, RoutedEventArgs e)
		{
			byte driveLevel;
			if (drive_level(nmos2_value.Text, out driveLevel))
				nmos(0x01, driveLevel);
		}

		/// <summary>
		/// Group 2, index 1, through sv.
		/// </summary>
		private void btn_sv2_Click(object sender, RoutedEventArgs e)
		{
			byte driveLevel;
			if (drive_level(nmos2_value.Text, out driveLevel))
				sv(0x01, driveLevel);
		}

		/// <summary>
		/// Group 3, index 2, through nmos.
		/// </summary>
		private void btn_nmos3_Click(object sender, RoutedEventArgs e)
		{
			byte driveLevel;
			if (drive_level(nmos3_value.Text, out driveLevel))
				nmos(0x02, driveLevel);
		}

		/// <summary>
		/// Group 3, index 2, through sv.
		/// </summary>
		private void btn_sv3_Click(object sender, RoutedEventArgs e)
		{
			byte driveLevel;
			if (drive_level(nmos3_value.Text, out driveLevel))
				sv(0x02, driveLevel);
		}
	}
}
