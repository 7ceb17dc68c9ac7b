/*
 * Implements a Revit dynamic updater. For each added or modified element whose "Family and Type"
 * value contains JALVIZO, it rewrites the "Jalvizo Spec" parameter and rebuilds length-based
 * items. Deleted ids are only passed to ExtApp.deleteclips. Execute hands each id to
 * stuffitfitting, which reads a Meters flag from Resources\Settings.ini beside the assembly, looks
 * the run code up through ExtApp.getsizesstr, and passes quantities worked out from the element
 * length to ExtApp.addclipsLen. The spec text, shaped run-nums-opts, carries state between events:
 * ADD builds it from saved user settings and MOD reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;
using RevitAddinJalvizo;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Dynamic updater that rebuilds the bill-of-materials items of JALVIZO trunking whenever such
    /// elements are added, modified or deleted.
    /// </summary>
    public class ElementUpdater2 : IUpdater
    {
        AddInId mAddinId = null;
        UpdaterId mUpdaterId = null;
        public ElementUpdater2(AddInId id)
        {
            mAddinId = id;
            // The GUID is fixed, so the UpdaterId is identical on every construction; GetUpdaterId
            // returns this value.
            mUpdaterId = new UpdaterId(mAddinId, new Guid("A82E6CD1-B385-403a-AC42-AA616CBAA8FD"));
        }

        /// <summary>
        /// Handles added ids first, then modified ids, then deleted ids, then calls Regenerate once
        /// so the document reflects all edits. Deleted ids only reach deleteclips, because a
        /// deleted element can no longer be read.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();
            Application app = doc.Application;
            // With no active view nothing is processed; stuffitfitting repeats this check for
            // callers other than Execute.
            if (doc.ActiveView == null)
            {
                return;
            }
            ICollection<ElementId> feAdd = data.GetAddedElementIds();
            foreach (ElementId id in feAdd)
            {
                ElementUpdater2.stuffitfitting(id, doc, app, "ADD");
            }
            ICollection<ElementId> feMod = data.GetModifiedElementIds();
            foreach (ElementId id in feMod)
            {
                ElementUpdater2.stuffitfitting(id, doc, app, "MOD");
            }
            ICollection<ElementId> feDel = data.GetDeletedElementIds();
            foreach (ElementId id in feDel)
            {
                ExtApp.deleteclips(id, doc);
            }
            doc.Regenerate();
        }

        public string GetAdditionalInformation()
        {
            return "ElementUpdater2";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.FloorsRoofsStructuralWalls;
        }

        public UpdaterId GetUpdaterId()
        {
            return mUpdaterId;
        }

        public string GetUpdaterName()
        {
            return "ElementUpdater2";
        }

        /// <summary>
        /// Refreshes the "Jalvizo Spec" code of one trunking element and recreates its items from
        /// its length. The action is either "ADD" or "MOD". Elements whose "Family and Type" does
        /// not contain JALVIZO are left untouched.
        /// </summary>
        public static void stuffitfitting(ElementId id, Document doc, Application app, string action)
        {
            if (doc.ActiveView == null)
            {
                return;
            }
            string exepath = "";
            exepath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (exepath.StartsWith("file:\\"))
            {
                exepath = exepath.Substring("file:\\".Length);
            }
            Inifile ini = new Inifile(exepath + "\\Resources\\Settings.ini");
            // MeterStr selects between the two quantity branches below; only the exact text
            // "false" selects the first one.
            string MeterStr = ini.IniReadValue("Settings", "Meters");

            Element e = doc.GetElement(id);
            Parameter p0 = e.LookupParameter("Family and Type");
            string runstr = "";
            string opts = "";
            string nums = "";
            // A missing or read-only "Family and Type" parameter, or a value without JALVIZO in
            // any letter case, leaves the element unchanged.
            if (p0 != null
                && !p0.IsReadOnly
                 && p0.AsValueString().ToUpper().Contains("JALVIZO")    //if  is a JalvizoTrunking
                )
            {
                Parameter pr = e.LookupParameter("Datum");
                // A "Datum" parameter showing "No" is switched on by setting 1; any other value is
                // left as it is.
                if (pr != null && pr.HasValue && pr.AsValueString() == "No")
                {
                    pr.Set(1);
                }
                string name = e.Name;
                // The type name must split on '_' into exactly three parts, and the third part is
                // the run code: a name like "A_B_R1" gives "R1". Any other shape reports an error
                // and stops.
                string[] runnamestr = name.Split('_');
                if (runnamestr.Count() != 3)
                {
                    ExtApp.ErrorMsg("JALVIZO trunking Range'" + name + "' cannot be identified.");
                    return;
                }
                runstr = runnamestr[2];

                // opts is still empty here, so this lookup checks that the run code exists and
                // supplies default width and height strings in items 0 and 1.
                var rundata = ExtApp.getsizesstr(runstr, opts);
                if (rundata == null)
                {
                    ExtApp.ErrorMsg("JALVIZO trunking Range'" + name + "' not found in XML.");
                    return;
                }
                string szW = rundata[0];
                string szH = rundata[1];

                double szdbl1 = 99.988;
                double szdbl2 = 99.988;
                string szstr1 = "";
                string szstr2 = "";

                // Walks every connector referenced by this element's connectors. Each connected
                // one described as BRANCH replaces szW and szH, so the last such match wins.
                ConnectorSet cs = ElementUpdater1.GetConnectors(e);
                Connector cconm = null;
                Connector cconf = null;
                string fromrun = "";
                foreach (Connector con in cs)
                {
                    ConnectorSet allconn = con.AllRefs;
                    ConnectorSetIterator csi = allconn.ForwardIterator();
                    while (csi.MoveNext())
                    {
                        Connector conrun = csi.Current as Connector;
                        if (conrun.Description.ToUpper() == "BRANCH" && conrun.IsConnected)
                        {
                            fromrun = conrun.Owner.Name;
                            // Connector sizes are in feet, and 304.8 gives millimetres; the
                            // smaller size becomes the width. For example, 0.5 by 0.25 feet gives
                            // szW "76 mm" and szH "152 mm".
                            szdbl1 = conrun.Width * 304.8;
                            szdbl2 = conrun.Height * 304.8;
                            szstr1 = szdbl1.ToString("0.") + " mm";
                            szstr2 = szdbl2.ToString("0.") + " mm";
                            if (szdbl1 < szdbl2)
                            {
                                szW = szstr1;
                                szH = szstr2;
                            }
                            else
                            {
                                szW = szstr2;
                                szH = szstr1;
                            }
                        }
                    }
                }
                //if new trunk added
                if (action == "ADD")
                {
                    // On ADD the options and number digits come from the saved user settings. The
                    // spec is written as run-nums-opts, e.g. "R1-213-DC", and is set only when the
                    // text differs.
                    opts = RevitAddinJalvizoTrunking.Properties.Settings.Default.Opts;
                    nums = RevitAddinJalvizoTrunking.Properties.Settings.Default.Nums;
                    // An empty run code means the name's third part was empty, which is reported
                    // as the element not having been placed through the ribbon command.
                    if (runstr == "")
                    {
                        ExtApp.ErrorMsg("JALVIZO trunking must be added from Ribbon Command only.");
                        return;
                    }
                    Parameter p1 = e.LookupParameter("Jalvizo Spec");
                    if (p1 != null)
                    {
                        string bomop = runstr + "-" + nums + "-" + opts;
                        if (p1.AsString() != bomop)
                        {
                            p1.Set(bomop);
                        }
                    }
                }
                //if trunk is moved or resized
                if (action == "MOD")
                {
                    // On MOD the nums and opts stored in the existing spec are kept and only the
                    // run code is refreshed from the type name. The stored text needs at least
                    // three '-'-separated parts, or the indexing throws. If the spec has no value,
                    // nums and opts stay empty and no divider or screen items are added below.
                    Parameter p1 = e.LookupParameter("Jalvizo Spec");
                    if (p1 != null
                        && p1.HasValue
                        )
                    {
                        string mtr = p1.AsString();
                        string[] mtrarr = mtr.Split('-');
                        nums = mtrarr[1];
                        opts = mtrarr[2];
                        Parameter p2 = e.LookupParameter("Jalvizo Spec");
                        if (p2 != null)
                        {
                            string bomop = runstr + "-" + nums + "-" + opts;
                            if (p2.AsString() != bomop)
                            {
                                p2.Set(bomop);
                            }
                        }
                    }
                }
                //puts in the clipper parameters
                ExtApp.deleteclips(id, doc);
                // Length is read as its display string and parsed. A missing or empty Length
                // leaves len at 0, which skips every quantity below, since each is added only when
                // above 0.
                double len = 0;
                Parameter pwmm = e.LookupParameter("Length");
                if (pwmm != null && pwmm.HasValue)
                {
                    try
                    {
                        len = Convert.ToDouble(pwmm.AsValueString());
                    }
                    catch (Exception ee)
                    {
                        MessageBox.Show(ee.Message);
                        throw ee;
                    }
                }
                else
                {
                    len = 0;
                }
                // This second lookup passes the real opts. Items 3 to 11 supply the joint, divider
                // and screen part data and the material number used below.
                List<string> arrs = ExtApp.getsizesstr(runstr, opts);
                if (arrs != null)
                {
                    string trknext = arrs[3];
                    string trkptno = arrs[4];
                    string glandnext = arrs[5];
                    string glandnum = arrs[6];
                    string screenext = arrs[7];
                    string screennum = arrs[8];
                    string mattype = arrs[9];
                    string inlets = arrs[10];
                    string matnum = arrs[11];
                    string optsgot = "";
                    string[] bcode =new string[0];
                    Parameter pwmw = e.LookupParameter("Jalvizo Spec");
                    if (pwmw != null && pwmw.HasValue)
                    {
                        // The spec is read back once more, so runstr and optsgot match what was
                        // just stored; bcode is also what getDesc and getPtno work from.
                        bcode = pwmw.AsString().Split('-');
                        runstr = bcode[0];
                        optsgot = bcode[2];
                    }
                    else
                    {
                        // Without a spec value no items are added, even though deleteclips has
                        // already run for this element.
                        MessageBox.Show("Cannot identify Jalvizo Spec.");
                        return;
                    }
                    string tdesc = ElementUpdater1.getDesc(bcode, "Trunk", matnum);
                    string tptno = ElementUpdater1.getPtno(bcode, "Trunk");
                    //if metric
                    if (MeterStr == "false")
                    {
                        // Joints count whole 3000-unit lengths of len: 6500 gives 2, and anything
                        // under 3000 gives none.
                        int joints = (int)Math.Floor(len / 3000);
                        if (joints > 0)
                        {
                            string njn = trknext;
                            string jdesc = tdesc.Replace("Trunking", "Joint");
                            jdesc = jdesc.Replace(",.", "");
                            // The M option appends "AM" to the part number passed for joint items,
                            // while trknext is still passed unchanged as the first string
                            // argument.
                            if (opts.Contains('M'))
                            {
                                njn = njn + "AM";
                            }
                            //jointclips
                            ExtApp.addclipsLen(id, doc, trknext, "(A)", joints, 3, "Duct", jdesc, njn);
                        }
                        //metreclips
                        double metres = Math.Round(len / 3000, 2);

                        // In this branch the trunk quantity is len over 3000 rounded to two
                        // places, so 6500 gives 2.17.
                        if (metres > 0)
                        {
                            ExtApp.addclipsLen(id, doc, runstr, "(A)", metres, 2, "Duct", tdesc, tptno);
                        }
                        int divi = 0;
                        int glan = 0;
                        int screen = 0;
                        if (nums != "")
                        {
                            // nums holds single digits read by position: "213" gives divi 2, glan
                            // 1 and screen 3. A non-digit makes Convert.ToInt16 throw, and fewer
                            // than three characters makes Substring throw.
                            divi = Convert.ToInt16(nums.Substring(0, 1));
                            glan = Convert.ToInt16(nums.Substring(1, 1));
                            screen = Convert.ToInt16(nums.Substring(2, 1));
                        }
                        if (opts.Contains('D') && divi > 0)
                        {
                            int divlength = Convert.ToInt16(glandnum) * divi;
                            // The divider quantity is len times the divider count over glandnum,
                            // e.g. 6000 × 2 / 3000 = 4; a glandnext of "None" suppresses the item.
                            double divnum = Math.Round((len * divi) / Convert.ToDouble(glandnum), 2);
                            if (divnum > 0 && glandnext != "None")
                            {
                                //divider clips
                                ExtApp.addclipsLen(id, doc, glandnext, "(A)", divnum, 4, "Duct", "Jalvizo  Divider", glandnext);
                            }
                        }
                        if (opts.Contains('C') && glan > 0)
                        {
                            int screenlength = Convert.ToInt16(screennum) * glan;
                            // The screen quantity is len over 1000, times glan, over screennum:
                            // 6500 with glan 1 and screennum 2 gives 3.25. A screenext of "None"
                            // suppresses it.
                            double scrnum = Math.Round(len / 1000 * glan / Convert.ToDouble(screennum), 2);
                            if (scrnum > 0 && screenext != "None")
                            {
                                //cable screen clips
                                ExtApp.addclipsLen(id, doc, screenext, "(A)", scrnum, 5, "Duct", "Jalvizo Screening", screenext);
                            }
                        }
                    }
                    else
                    //if not metric
                    {
                        // Joint handling matches the other branch: one joint per whole 3000 of
                        // len, with "AM" added under the M option.
                        int joints = (int)Math.Floor(len / 3000);
                        if (joints > 0)
                        {
                            string njn = trknext;
                            string jdesc = tdesc.Replace("Trunking", "Joint");
                            jdesc = jdesc.Replace(",.", "");
                            if (opts.Contains('M'))
                            {
                                njn = njn + "AM";
                            }
                            //jointclips
                            ExtApp.addclipsLen(id, doc, trknext, "(A)", joints, 3, "Duct", jdesc, njn);
                        }
                        //meterclips
                        double metres = Math.Round(len / 1000, 2);

                        // Here the trunk quantity is len over 1000, so 6500 gives 6.5.
                        if (metres > 0)
                        {
                            ExtApp.addclipsLen(id, doc, runstr, "(A)", metres, 2, "Duct", tdesc, tptno);
                        }
                        int divi = 0;
                        int glan = 0;
                        int screen = 0;
                        if (nums != "")
                        {
                            divi = Convert.ToInt16(nums.Substring(0, 1));
                            glan = Convert.ToInt16(nums.Substring(1, 1));
                            screen = Convert.ToInt16(nums.Substring(2, 1));
                        }

                        if (opts.Contains('D') && divi > 0)
                        {
                            int divlength = Convert.ToInt16(glandnum) * divi;
                            // In this branch the divider quantity is length in metres times the
                            // divider count, without the glandnum divisor. For example, 6000 × 2
                            // gives 12.
                            double divnum = Math.Round(len / 1000 * divi, 2);
                            if (divnum > 0 && glandnext != "None")
                            {
                                //divider clips
                                ExtApp.addclipsLen(id, doc, glandnext, "(A)", divnum, 4, "Duct", "Jalvizo  Divider", glandnext);
                            }
                        }
                        if (opts.Contains('C') && glan > 0)
                        {
                            int screenlength = Convert.ToInt16(screennum) * glan;
                            // The screen quantity here is len over 1000 times glan, without the
                            // screennum divisor: 6500 with glan 1 gives 6.5.
                            double scrnum = Math.Round(len / 1000 * glan, 2);
                            if (scrnum > 0 && screenext != "None")
                            {
                                //cable screen clips
                                ExtApp.addclipsLen(id, doc, screenext, "(A)", scrnum, 5, "Duct", "Jalvizo Screening", screenext);
                            }
                        }
                    }
                }
                else
                {
                    // When getsizesstr has no entry for this run code and these options, nothing
                    // is added after deleteclips.
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the largest Flow, divided by a fixed factor, found on connectors reached through
        /// the element's connected connectors. Only HVAC or piping domains are counted. Typ picks
        /// the cast: "Family" and "Term" as FamilyInstance, "Duct" as Duct, "Flex" as FlexDuct. Any
        /// other Typ returns 0, and an id that does not cast throws on the null result.
        /// </summary>
        public static double getcons(ElementId id, Document doc, string Typ)
		{
			double maxval = 0;
			ConnectorSetIterator it = null;
			if (Typ == "Family")
			{
				FamilyInstance fi = doc.GetElement(id) as FamilyInstance;
				it = fi.MEPModel.ConnectorManager.Connectors.ForwardIterator();
				while (it.MoveNext())
				{
					Connector conn = it.Current as Connector;
					if (conn.IsConnected)
					{
						ConnectorSet cs = conn.AllRefs;
						ConnectorSetIterator csi = cs.ForwardIterator();
						while (csi.MoveNext())
						{
							Connector conn2 = it.Current as Connector;
							if (conn2 != null)
							{
								ConnectorSet cs2 = conn.AllRefs;
								ConnectorSetIterator csi2 = cs2.ForwardIterator();
								while (csi2.MoveNext())
								{
									Connector remote_conn = csi2.Current as Connector;
									ElementId other_id = remote_conn.Owner.Id;
									Element other_elem = doc.GetElement(other_id);
									// Comparing enum names as text keeps only the Domain values
									// DomainHvac and DomainPiping; other domains are ignored.
									if (
										remote_conn.Domain.ToString() == "DomainHvac"
										|| remote_conn.Domain.ToString() == "DomainPiping"
									)
									{
										double oo = remote_conn.Flow / 0.035314666721488586;
										if (oo > maxval)
										{
											maxval = oo;
										}
									}
								}
							}
						}
					}
				}
			}
			if (Typ == "Duct")
			{
				Duct du = doc.GetElement(id) as Duct;
				it = du.ConnectorManager.Connectors.ForwardIterator();
				while (it.MoveNext())
				{
					Connector conn = it.Current as Connector;
					if (conn.IsConnected)
					{
						ConnectorSet cs = conn.AllRefs;
						ConnectorSetIterator csi = cs.ForwardIterator();
						while (csi.MoveNext())
						{
							Connector conn2 = it.Current as Connector;
							if (conn2 != null)
							{
								ConnectorSet cs2 = conn.AllRefs;
								ConnectorSetIterator csi2 = cs2.ForwardIterator();
								while (csi2.MoveNext())
								{
									Connector remote_conn = csi2.Current as Connector;
									ElementId other_id = remote_conn.Owner.Id;
									Element other_elem = doc.GetElement(other_id);
									if (
										remote_conn.Domain.ToString() == "DomainHvac"
										|| remote_conn.Domain.ToString() == "DomainPiping"
									)
									{
										double oo = remote_conn.Flow / 0.035314666721488586;
										if (oo > maxval)
										{
											maxval = oo;
										}
									}
								}
							}
						}
					}
				}
			}
			if (Typ == "Flex")
			{
				FlexDuct du = doc.GetElement(id) as FlexDuct;
				it = du.ConnectorManager.Connectors.ForwardIterator();
				while (it.MoveNext())
				{
					Connector conn = it.Current as Connector;
					if (conn.IsConnected)
					{
						ConnectorSet cs = conn.AllRefs;
						ConnectorSetIterator csi = cs.ForwardIterator();
						while (csi.MoveNext())
						{
							Connector conn2 = it.Current as Connector;
							if (conn2 != null)
							{
								ConnectorSet cs2 = conn.AllRefs;
								ConnectorSetIterator csi2 = cs2.ForwardIterator();
								while (csi2.MoveNext())
								{
									Connector remote_conn = csi2.Current as Connector;
									ElementId other_id = remote_conn.Owner.Id;
									Element other_elem = doc.GetElement(other_id);
									if (
										remote_conn.Domain.ToString() == "DomainHvac"
										|| remote_conn.Domain.ToString() == "DomainPiping"
									)
									{
										double oo = remote_conn.Flow / 0.035314666721488586;
										if (oo > maxval)
										{
											maxval = oo;
										}
									}
								}
							}
						}
					}
				}
			}
			if (Typ == "Term")
			{
				FamilyInstance fi = doc.GetElement(id) as FamilyInstance;
				it = fi.MEPModel.ConnectorManager.Connectors.ForwardIterator();
				while (it.MoveNext())
				{
					Connector conn = it.Current as Connector;
					if (conn.IsConnected)
					{
						ConnectorSet cs = conn.AllRefs;
						ConnectorSetIterator csi = cs.ForwardIterator();
						while (csi.MoveNext())
						{
							Connector conn2 = csi.Current as Connector;
							if (conn2 != null)
							{
								// Unlike the other branches, this one reads the flow from the
								// linked connector conn2 itself rather than from its references.
								ElementId other_id = conn2.Owner.Id;
								Element other_elem = doc.GetElement(other_id);
								if (
									conn2.Domain.ToString() == "DomainHvac"
									|| conn2.Domain.ToString() == "DomainPiping"
								)
								{
									double oo = conn2.Flow / 0.035314666721488586;
									if (oo > maxval)
									{
										maxval = oo;
									}
								}
							}
						}
					}
				}
			}
			// maxval starts at 0, so with nothing connected the result is 0 and negative flows
			// never lower it.
			return maxval;
		}
	}
}
