/*
 * Keeps JALVIZO trunking fittings in a Revit model in line with their connections and with a
 * catalogue read through ExtApp. ElementUpdater1 is a Revit dynamic updater: Execute hands each
 * added or modified element to stuffitfittingAdd and each deleted id to ExtApp.deleteclips.
 * stuffitfittingAdd sends family instances whose name contains LAYOUT to StuffitLayouts and all
 * others to StuffitLayoutsReal. StuffitLayouts works out orientation, catalogue node, spec, part
 * number, description and clips from the connected geometry, while StuffitLayoutsReal rebuilds
 * part number and description from the stored "Jalvizo Spec" string. The helpers getcons,
 * getconsMulti and getconsTee judge a fitting by connector heights and by which MEP spaces hold
 * its connectors, its location and its JALVIZO_DATUM sub-components. getPtno and getDesc turn the
 * dash-separated spec fields into a part number and a description, so a spec written in one run is
 * what a later run reads back.
 */
namespace RevitAddinJalvizoTrunking
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Xml;

  using Autodesk.Revit.UI;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Mechanical;
  using Autodesk.Revit.DB.Architecture;

  /// <summary>
  /// class for when the is any change to elements of a certain type
  /// </summary>
  public partial class ElementUpdater1 : IUpdater
  {
    /// <summary>
    /// mAddinId is the add-in id given to the constructor. mUpdaterId pairs it with a fixed GUID,
    /// and Revit uses that pair to tell this updater apart from every other one and to match it
    /// with its registration and triggers.
    /// </summary>
    private AddInId mAddinId = null;
    private UpdaterId mUpdaterId = null;
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="id"></param>
    public ElementUpdater1(AddInId id)
    {

      mAddinId = id;
      // The GUID is a literal, so the UpdaterId is the same in every session. Changing it gives
      // the updater a new identity in Revit's eyes.
      mUpdaterId = new UpdaterId(mAddinId, new Guid("A82E6CD1-B385-403A-AC42-AA616CBAA6ED"));
    }

    /// <summary>
    /// Revit calls Execute inside the transaction that made the change, so every parameter write
    /// and clip change made below becomes part of that change. Added and modified ids go through
    /// stuffitfittingAdd with the action strings "ADD" and "MOD". For layout families these decide
    /// whether opts and nums come from the saved settings or from the element's own spec. Deleted
    /// ids no longer resolve to elements, so only the id is passed on to ExtApp.deleteclips.
    /// </summary>
    public void Execute(UpdaterData data)
    {
      Document MyDoc = data.GetDocument();
      // When the document has no active view, nothing in the batch is processed. This includes the
      // clip removal for deleted ids.
      if (MyDoc.ActiveView == null)
      {
        return;
      }

      // Any exception thrown while processing an element stops the remaining ids in this batch,
      // because there is a single try block. The exception is then shown to the user.
      try
      {
        // Added ids are handled before modified ones, and both before deletions. An id reported as
        // modified is processed with "MOD", so a layout fitting's opts and nums come from its
        // stored Jalvizo Spec rather than from the settings.
        ICollection<ElementId> added_ids = data.GetAddedElementIds();

        foreach (ElementId id in added_ids)
        {
          stuffitfittingAdd(id, MyDoc,"ADD");
        }

        ICollection<ElementId> modified_ids = data.GetModifiedElementIds();
        foreach (ElementId id in modified_ids)
        {
          stuffitfittingAdd(id, MyDoc,"MOD");
        }

        ICollection<ElementId> delete_ids = data.GetDeletedElementIds();
        foreach (ElementId id in delete_ids)
        {
          ExtApp.deleteclips(id, MyDoc);
        }
        // Regenerate brings the model up to date after the parameter and clip changes made above
        // within the same transaction.
        MyDoc.Regenerate();
      }
      catch (Exception ex)
      {
        ExtApp.ErrorMsg("JALVIZO trunking could not be updated." + "\n" + ex.Message);
      }

    }

    /// <summary>
    /// GetAdditionalInformation and GetUpdaterName return the same fixed text, which Revit uses
    /// when it names this updater to the user.
    /// </summary>
    public string GetAdditionalInformation()
    {
      return "ElementUpdater1";
    }

    public ChangePriority GetChangePriority()
    {
      return ChangePriority.FabricationHangerHosts;
    }

    public UpdaterId GetUpdaterId()
    {
      // Returns the id built in the constructor. This is the value the updater is known by to
      // Revit's updater registry.
      return mUpdaterId;
    }

    public string GetUpdaterName()
    {
      return "ElementUpdater1";
    }

    /// <summary>
    /// Check if two doubles are the same with an epsilon value
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool sameDbl(double a, double b)
    {
      // Returns true when the two values differ by strictly less than 1e-9, whichever is larger.
      // Equal values fall into the else branch, where b - a is 0. For example, 1.0 and
      // 1.0000000005 count as the same, while 1.0 and 1.000000002 do not. getconsTee uses this to
      // test whether connector heights equal the fitting's height, which is a tighter test than
      // numsame's inclusive 1e-7.
      bool r = false;
      double epsilon = 0.000000001;
      if (a > b)
      {
        if (a - b < epsilon)
        {
          r = true;
        }
      }
      else
      {
        if (b - a < epsilon)
        {
          r = true;
        }
      }
      return r;
    }

    /// <summary>
    /// Check if the two chosen points are physically the same
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <returns></returns>
    public static bool issame(XYZ p1, XYZ p2)
    {
      // Points count as the same when they are less than 1e-7 apart in Revit's internal length
      // unit (feet). Points exactly 1e-7 apart already count as different.
      if (p1.DistanceTo(p2) < 0.0000001)
      { return true; }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Joint stuffup
    /// </summary>
    /// <param name="elem"></param>
    /// <param name="doc"></param>
    /// <param name="id"></param>
    /// <param name="action"></param>
    public static void StuffitLayouts(Element elem, Document doc, ElementId id, string action)
    {

      // StuffitLayouts handles layout families. After the manufacturer check it takes the range
      // code from the family name, reads the range's two sizes from the catalogue and derives an
      // angle text. It takes opts and nums from the saved settings on ADD or from the element's
      // spec on MOD, then branches on the fitting's Revit PartType. The strings declared here feed
      // the spec and the getDesc and getPtno inputs in every branch, so they must be set before
      // the switch.
      string opts = "";
      string nums = "";
      string szstr = "";
      string ang = "";

      // Elements that are not family instances, or whose Symbol cannot be read, are ignored
      // without any message.
      FamilyInstance fip = elem as FamilyInstance;
      if (fip == null)
      {
        return;
      }
      FamilySymbol fs;

      try
      {
        fs = fip.Symbol;
      }
      catch (Exception)
      {
        return;
      }

      // Only families whose type-level Manufacturer contains "JALVIZO" (matched
      // case-insensitively) are processed.
      if (fs.LookupParameter("Manufacturer") != null && fs.LookupParameter("Manufacturer").HasValue && fs.LookupParameter("Manufacturer").AsString().ToUpper().Contains("JALVIZO"))
      {

     
      Autodesk.Revit.DB.Parameter datum = elem.LookupParameter("Datum");
      if ((datum != null)  && datum.HasValue)
      {
        if (datum.AsValueString()=="No")
        {
          datum.Set(1);
        }
      }

      // The family name must have exactly three underscore-separated parts, the third being the
      // range code. A name like A_B_MTD4 gives szstr "MTD4". A_B or A_B_C_D makes the method
      // return with only Datum changed and no message shown.
      string s = fs.FamilyName;
      string[] words = s.Split(new char[] { '_' });

      if (words.Count() != 3)
      {
        return;
      }
      szstr = words[2];

      // check if this size is found and valid in the XML
      List<string> dbls = ExtApp.getsizesstr(szstr, "");
      if (dbls == null)
      {
        ExtApp.ErrorMsg("JALVIZO trunking Range'" + s + "' not found in XML.");
        return;
      }
      // The code reads the first two entries of getsizesstr's list. Only the text before the first
      // space of each is parsed as a number, so an entry "100 mm" gives 100. swDbl comes from the
      // first entry and swbDBL from the second. The full texts w and sw are kept for
      // SetValueString in the Tee branch.
      string w = dbls[0];
      string sw = dbls[1];
      string[] szsw = w.Split(new char[] { ' ' });
      string[] szswb = sw.Split(new char[] { ' ' });
      double swDbl = Convert.ToDouble(szsw[0]);

      double swbDBL = Convert.ToDouble(szswb[0]);
      // The angle text loses its degree sign and becomes 180 minus the angle, formatted as a whole
      // number. An Angle of 45° gives "135", and one of 90° gives "90". getPtno and getDesc add
      // fabricated-angle text only when this value is above 95, so 45° qualifies and 90° does not.
      // A missing Angle leaves ang empty, and those methods then skip the angle.
      Autodesk.Revit.DB.Parameter Parangle = elem.LookupParameter("Angle");
      if (Parangle != null && Parangle.HasValue)
      {
        ang = Parangle.AsValueString();
        ang = ang.Replace("°", "");
        ang = (180 - Convert.ToDouble(ang)).ToString("0.");
      }
      // On ADD, opts and nums come from the saved Settings values Opts and Nums. An empty range
      // code is refused with a message, and nothing after this point is changed.
      if (action == "ADD")
      {
        opts = "";
        nums = "";

        opts = RevitAddinJalvizoTrunking.Properties.Settings.Default.Opts;
        nums = RevitAddinJalvizoTrunking.Properties.Settings.Default.Nums;
        if (szstr == "")
        {
          ExtApp.ErrorMsg("JALVIZO trunking must be added from Ribbon Command only.");
          return;
        }
      }
        double w2 = 0, h = 0, row = 0;

        string type = "";
        XmlNode curNode = null;
       
      // PartType comes from the fitting's MechanicalFitting model. The switch compares its text
      // form, so each case label must match the enum member name exactly.
      PartType ptyp = (fip.MEPModel as MechanicalFitting).PartType;
      XmlNode curNodejoint = null;
      string desc = "";
      string nn = "";
      if (action == "MOD")
      {
        
        // On MOD, the last two dash-separated fields of the stored spec become nums and opts. The
        // spec "MTD4-A12-AngleInt-90-0010-MF" gives nums "0010" and opts "MF". Counting from the
        // end keeps this right even when the part number in the middle contains dashes. A missing
        // or valueless spec leaves both empty.
        Autodesk.Revit.DB.Parameter mpord = elem.LookupParameter("Jalvizo Spec");

        if (mpord != null && mpord.HasValue)
        {
          string mpo = mpord.AsString();

          string[] words2 = mpo.Split(new char[] { '-' });
          nums = words2[words2.Count() - 2];
          opts = words2[words2.Count() - 1];
        }

      }
      switch (ptyp.ToString())
      {
       
        case "Elbow":
         

          type = "";

          // getcons reports INT or EXT for a level elbow, and Up or Down for one whose connectors
          // sit at different heights. "Out", an empty result and any other value fall back to
          // AngleInt. The chosen type serves both as the catalogue node name within the range and
          // as the third field of the spec.
          string fm = getcons(id, doc, "Family");
          if (fm == "INT")
          {
            type = "AngleInt";
          }
          else if (fm == "EXT")
          {
            type = "AngleExt";
          }
          else if (fm == "Up")
          {
            type = "FlatAngleUp";
          }
          else if (fm == "Down")
          {
            type = "FlatAngleDn";
          }
          else
          {
            type = "AngleInt";
          }

          Autodesk.Revit.DB.Parameter pw1 = elem.LookupParameter("Duct Width 1");
          if (pw1 != null)
          {
            w2 = pw1.AsDouble();
          }
          Autodesk.Revit.DB.Parameter H2 = elem.LookupParameter("Duct Height");
          if (H2 != null)
          {
            h = H2.AsDouble();
          }
          curNode = ExtApp.getsizesnode(szstr, type);

            // When the range has no node for this type, the elbow branch changes nothing more: no
            // spec, description, part number or clips.
            if (curNode != null)
            {
              // The range's Joint node supplies the part number and description for the joint
              // clips added at the end of this branch. Its Desc and PtNo children must exist, or
              // the resulting exception ends the batch through Execute's handler.
              curNodejoint = ExtApp.getsizesnode(szstr, "Joint");

              XmlNode jd = curNodejoint["Desc"].FirstChild;
              string jdesc = jd.Value;
              XmlNode jp = curNodejoint["PtNo"].FirstChild;
              string jptno = jp.Value;

              // Catalogue lengths are a number, a space and a unit. The parameter's display string
              // is compared with the number alone, and the full text with its unit goes to
              // SetValueString. The parameter is therefore written only when the displayed number
              // differs, which relies on the display showing the number without its unit. The same
              // pattern is used for every length below.
              XmlNode s1 = curNode["ShoulderLength"].FirstChild;
              string ss1 = s1.Value;
              string[] sss1 = ss1.Split(new char[] { ' ' });
              Autodesk.Revit.DB.Parameter SL = elem.LookupParameter("ShoulderLength");
              if (SL != null && SL.AsValueString() != sss1[0])
              {
                SL.SetValueString(ss1);
                
              }
              XmlNode s1a = curNode["Extention"].FirstChild;
              string ss1a = s1a.Value;
              string[] sss1a = ss1a.Split(new char[] { ' ' });
              // Families spell this parameter either Extention or Extension. The first spelling is
              // tried first, and the second only when the first is absent.
              Autodesk.Revit.DB.Parameter SL1 = elem.LookupParameter("Extention");
              if (SL1 == null)
              {
                SL1 = elem.LookupParameter("Extension");
              }
              if (SL1 != null && SL1.AsValueString() != sss1a[0])
              {
                SL1.SetValueString(ss1a);
                
              }
              // A catalogue part number "MTD4-A12" splits into {"MTD4","A12"}. A part number with
              // no dash, such as "A12", or with two or more dashes, becomes {szstr, whole part
              // number}. Either way, words4[1] is the field that getPtno and getDesc use as the
              // base, so the first case yields base "A12".
              XmlNode p1 = curNode["PtNo"].FirstChild;
              string pp1 = p1.Value;

              string[] words4 = new string[0];
              words4 = pp1.Split(new char[] { '-' });

              if (words4.Count() != 2)
              {
                words4 = new string[] { szstr, pp1 };
              }
              Autodesk.Revit.DB.Parameter dpord = elem.LookupParameter("Jalvizo Spec");
              if (dpord != null)
              {
                // The spec joins range, full catalogue part number, type, angle, nums and opts
                // with dashes, for example "MTD4-A12-AngleExt-135-0010-EF". The MOD path above and
                // StuffitLayoutsReal read it back by position, so the field order must not change.
                if (dpord.AsString() != szstr + "-" + pp1 + "-" + type + "-" + ang + "-" + nums + "-" + opts)
                {
                  dpord.Set(szstr + "-" + pp1 + "-" + type + "-" + ang + "-" + nums + "-" + opts);

                } 
              }
              string[] slen7 = new string[] { words4[0], words4[1], type, ang, nums, opts };
              XmlNode tt = curNode["Desc"].FirstChild;
              string n2 = tt.Value;
              // getDesc appends option text to the catalogue description. It adds " + Security
              // Fittings" exactly when opts contains F, so the SecurityFittings Yes/No flag set
              // below follows the F option.
              desc = getDesc(slen7, "Elbow", n2);

              {
                Autodesk.Revit.DB.Parameter mid = elem.LookupParameter("ModelReference");
                if (mid != null )
                {
                  if (mid.AsString() != desc)
                  {
                    mid.Set(desc);
                  }
                }
              }


              if (desc.Contains("Security Fittings"))
              {

                Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
                if (sf != null)
                {
                  if (sf.AsValueString() == "No")
                  {
                    sf.Set(1);
                  }
                }
              }
              else
              {
                Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
                if (sf != null)
                {
                  if (sf.AsValueString() == "Yes")
                  {
                    sf.Set(0);
                  }
                }
              }
              
              

              // ModelNumber gets getPtno's result: the base part number, then AM for option M, FP
              // plus the angle when the angle is above 95, -DG for G and -SF for F. Base "A12"
              // with ang "135" and opts "MF" gives "A12AMFP135-SF".
              nn = getPtno(slen7, "Elbow");


              Autodesk.Revit.DB.Parameter mpo3 = elem.LookupParameter("ModelNumber");
              if (mpo3 != null)
              {
                if (mpo3.AsString() != nn)
                {
                  mpo3.Set(nn);
                }
              }
              int extlen = 0;
              if (nums.Length > 2)
              {
                // This reads the third digit of the four-digit nums code as the screening
                // extension length. With nums "1234" the length is 3, and a shorter nums leaves it
                // at 0.
                extlen = Convert.ToInt16(nums.Substring(2, 1));
              }
              string s12;
              // s12 is the first attribute of the ScreeningExt child of the type node's parent.
              // The text "None" means no screening clip is added.
              s12 = curNode.ParentNode["ScreeningExt"].Attributes[0].Value;
              // ExtApp.deleteclips runs for this elbow's id before the screening and joint clips
              // are added. Whatever it clears therefore cannot include the clips added in this
              // run.
              ExtApp.deleteclips(elem.Id, doc);
              // A screening clip is added only for an external angle (type AngleExt) that has
              // option E, a non-zero extension digit and a screening code other than "None". The
              // digit is the clip length, so nums "0020" gives length 2. Rounding a whole number
              // to two places leaves it unchanged.
              if (type == "AngleExt")
              {
                if (opts.Contains('E') == true && extlen > 0)
                {
                  double length1 = Convert.ToDouble(extlen);

                  length1 = Math.Round(length1, 2);

                  if (length1 > 0 && s12 != "None")
                  {
                    ExtApp.addclipsLen(elem.Id, doc, s12, "(A)", length1, 1, "Fitting", n2 + " Screening", s12);
                  }
                }
              }
              // From here on, nn and desc hold the joint's part number and description instead of
              // the elbow's. With option M they gain the AM suffix and the Antimicrobial text.
              nn = jptno;
              desc = jdesc;
              if (opts.Contains('M'))
              {
                nn = jptno + "AM";
                desc = jdesc + " Antimicrobial";
              }
              {
              // Only the seven range codes tested in this block get joint clips, each mapped to
              // its own joint clip code. Any other range gets none. The tests are separate ifs,
              // but at most one can match szstr.
              if (szstr == "MT60")
              {
                // One joint clip for each end of the elbow; 6 and 7 only lift each clip that many
                // thousandths of a foot above the fitting's point, so the two do not coincide.
                ExtApp.addclipsLen(elem.Id, doc, "MT60J", "(A)", 1, 6, "Fitting", desc, nn);
                ExtApp.addclipsLen(elem.Id, doc, "MT60J", "(A)", 1, 7, "Fitting", desc, nn);
              }
                if (szstr == "MTD4")
                {
                  ExtApp.addclipsLen(elem.Id, doc, "MTDJ4", "(A)", 1, 6, "Fitting", desc, nn);
                  ExtApp.addclipsLen(elem.Id, doc, "MTDJ4", "(A)", 1, 7, "Fitting", desc, nn);
                }
                if (szstr == "MTD3")
                {
                  ExtApp.addclipsLen(elem.Id, doc, "MTDJ3", "(A)", 1, 6, "Fitting", desc, nn);
                  ExtApp.addclipsLen(elem.Id, doc, "MTDJ3", "(A)", 1, 7, "Fitting", desc, nn);
                }
                if (szstr == "MTDQ3")
                {
                  ExtApp.addclipsLen(elem.Id, doc, "MTDQJ3", "(A)", 1, 6, "Fitting", desc, nn);
                  ExtApp.addclipsLen(elem.Id, doc, "MTDQJ3", "(A)", 1, 7, "Fitting", desc, nn);
                }
                if (szstr == "MTDQ4")
                {
                  ExtApp.addclipsLen(elem.Id, doc, "MTDQJ4", "(A)", 1, 6, "Fitting", desc, nn);
                  ExtApp.addclipsLen(elem.Id, doc, "MTDQJ4", "(A)", 1, 7, "Fitting", desc, nn);
                }
                if (szstr == "MTS3")
                {
                  ExtApp.addclipsLen(elem.Id, doc, "MTSJ3", "(A)", 1, 6, "Fitting", desc, nn);
                  ExtApp.addclipsLen(elem.Id, doc, "MTSJ3", "(A)", 1, 7, "Fitting", desc, nn);
                }
                if (szstr == "MTS4")
                {
                  ExtApp.addclipsLen(elem.Id, doc, "MTSJ4", "(A)", 1, 6, "Fitting", desc, nn);
                  ExtApp.addclipsLen(elem.Id, doc, "MTSJ4", "(A)", 1, 7, "Fitting", desc, nn);
                }
              }

            }
          break;
        case "Tee":


          type = "";

          List<string> fmlist = new List<string>();
          // getconsTee returns three strings: Up or Down for the branch, Flip or NoFlip, and the
          // range codes of the ducts on the right, left and branch ends joined by dashes, with
          // missing ends filled in from the others. A right duct of range MTD4, a branch duct of
          // MTD3 and nothing on the left give sizelayout "MTD4-MTD4-MTD3".
          fmlist = getconsTee(id, doc, "Family");
          string fmtap = fmlist[0];
          string fmcapLR = fmlist[1];
          string sizelayout = fmlist[2];
          string woffs = "";
          string[] words3 = sizelayout.Split(new char[] { '-' });
          // With no duct connected to any end the size string is empty, and the tee is left as it
          // is until a duct is connected.
          if (sizelayout == "")
          {
            break;
          }
          // Only the first field (right end) and the third (branch) are compared. Equal codes need
          // no offset. MTD4 to MTD3, MTDQ4 to MTDQ3 and MTS4 to MTD3 add "~3" to the catalogue
          // type name, so "MTD4-MTD4-MTD3" looks up FlatTeeUp~3 or FlatTeeDn~3. MTS4 to MTD4 and
          // MTS3 to MTD3 use the plain name. Any other pair shows the valid list and returns
          // before any clip is removed.
          if (words3[0] == words3[2])
          {

          }
          else if (words3[0] == "MTD4" && words3[2] == "MTD3")
          {
            woffs = "~3";
          }
          else if (words3[0] == "MTDQ4" && words3[2] == "MTDQ3")
          {
            woffs = "~3";
          }
          else if (words3[0] == "MTS4" && words3[2] == "MTD4")
          {
            
          }
          else if (words3[0] == "MTS4" && words3[2] == "MTD3")
          {
            woffs = "~3";
          }
          else if (words3[0] == "MTS3" && words3[2] == "MTD3")
          {
            
          }
          else
          {
            ExtApp.ErrorMsg("JALVIZO trunking Tee transition is invalid." + "\n" + " Valid Options are:" + "\n" + "MTS4 - MTD4 OR MTD3"
              + "\n" + "MTD4 - MTD3" + "\n" + "MTDQ4 - MTDQ3" + "\n" + "MTS3 - MTD3");
            return;
          }
  
            // The tee's clips are cleared, then one joint clip is added for each field of
            // sizelayout, lifted by 4, 5 and 6. Each field's Joint node is read even when no clip
            // code matches it. A field with no Joint node in the catalogue raises an exception,
            // which Execute reports.
            ExtApp.deleteclips(id, doc);
          XmlNode t1a = ExtApp.getsizesnode(words3[0], "Joint");
          XmlNode t1 = t1a["Desc"].FirstChild;
          string tt1 = t1.Value;
          XmlNode p1j = t1a["PtNo"].FirstChild;
          string p1jj = p1j.Value;
          XmlNode t2a = ExtApp.getsizesnode(words3[1], "Joint");
          XmlNode t2 = t2a["Desc"].FirstChild;
          string tt2 = t2.Value;
          XmlNode p2j = t2a["PtNo"].FirstChild;
          string p2jj = p2j.Value;
          XmlNode t3a = ExtApp.getsizesnode(words3[2], "Joint");
          XmlNode t3 = t3a["Desc"].FirstChild;
          string tt3 = t3.Value;
          XmlNode p3j = t3a["PtNo"].FirstChild;
          string p3jj = p3j.Value;


          // Option M marks all three joint clips as antimicrobial, in both part number and
          // description.
          if (opts.Contains('M'))
          {
            p1jj = p1jj + "AM";
            tt1 = tt1 + " Antimicrobial";
            p2jj = p2jj + "AM";
            tt2 = tt2 + " Antimicrobial";
            p3jj = p3jj + "AM";
            tt3 = tt3 + " Antimicrobial";
          }
          {
            if (words3[0] == "MT60")
            {
              // One joint clip for each part of the size string (the two main ends and the
              // branch); 4, 5 and 6 only lift each clip that many thousandths of a foot.
              ExtApp.addclipsLen(id, doc, "MT60J", "(A)", 1, 4, "Fitting", tt1, p1jj);
            }
            if (words3[1] == "MT60")
            {
              ExtApp.addclipsLen(id, doc, "MT60J", "(A)", 1, 5, "Fitting", tt2, p2jj);
            }
            if (words3[2] == "MT60")
            {
              ExtApp.addclipsLen(id, doc, "MT60J", "(A)", 1, 6, "Fitting", tt3, p3jj);
            }
            if (words3[0] == "MTD4")
            {
              ExtApp.addclipsLen(id, doc, "MTDJ4", "(A)", 1, 4, "Fitting", tt1, p1jj);
            }
            if (words3[1] == "MTD4")
            {
              ExtApp.addclipsLen(id, doc, "MTDJ4", "(A)", 1, 5, "Fitting", tt2, p2jj);
            }
            if (words3[2] == "MTD4")
            {
              ExtApp.addclipsLen(id, doc, "MTDJ4", "(A)", 1, 6, "Fitting", tt3, p3jj);
            }
            if (words3[0] == "MTD3")
            {
              ExtApp.addclipsLen(id, doc, "MTDJ3", "(A)", 1, 4, "Fitting", tt1, p1jj);
            }
            if (words3[1] == "MTD3")
            {
              ExtApp.addclipsLen(id, doc, "MTDJ3", "(A)", 1, 5, "Fitting", tt2, p2jj);
            }
            if (words3[2] == "MTD3")
            {
              ExtApp.addclipsLen(id, doc, "MTDJ3", "(A)", 1, 6, "Fitting", tt3, p3jj);
            }
            if (words3[0] == "MTDQ3")
            {
              ExtApp.addclipsLen(id, doc, "MTDQJ3", "(A)", 1, 4, "Fitting", tt1, p1jj);
            }
            if (words3[1] == "MTDQ3")
            {
              ExtApp.addclipsLen(id, doc, "MTDQJ3", "(A)", 1, 5, "Fitting", tt2, p2jj);
            }
            if (words3[2] == "MTDQ3")
            {
              ExtApp.addclipsLen(id, doc, "MTDQJ3", "(A)", 1, 6, "Fitting", tt3, p3jj);
            }
            if (words3[0] == "MTDQ4")
            {
              ExtApp.addclipsLen(id, doc, "MTDQJ4", "(A)", 1, 4, "Fitting", tt1, p1jj);
            }
            if (words3[1] == "MTDQ4")
            {
              ExtApp.addclipsLen(id, doc, "MTDQJ4", "(A)", 1, 5, "Fitting", tt2, p2jj);
            }
            if (words3[2] == "MTDQ4")
            {
              ExtApp.addclipsLen(id, doc, "MTDQJ4", "(A)", 1, 6, "Fitting", tt3, p3jj);
            }
            if (words3[0] == "MTS3")
            {
              ExtApp.addclipsLen(id, doc, "MTSJ3", "(A)", 1, 4, "Fitting", tt1, p1jj);
            }
            if (words3[1] == "MTS3")
            {
              ExtApp.addclipsLen(id, doc, "MTSJ3", "(A)", 1, 5, "Fitting", tt2, p2jj);
            }
            if (words3[2] == "MTS3")
            {
              ExtApp.addclipsLen(id, doc, "MTSJ3", "(A)", 1, 6, "Fitting", tt3, p3jj);
            }
            if (words3[0] == "MTS4")
            {
              ExtApp.addclipsLen(id, doc, "MTSJ4", "(A)", 1, 4, "Fitting", tt1, p1jj);
            }
            if (words3[1] == "MTS4")
            {
              ExtApp.addclipsLen(id, doc, "MTSJ4", "(A)", 1, 5, "Fitting", tt2, p2jj);
            }
            if (words3[2] == "MTS4")
            {
              ExtApp.addclipsLen(id, doc, "MTSJ4", "(A)", 1, 6, "Fitting", tt3, p3jj);
            }

          }
          // In this path getconsTee's first value is only ever Up or Down, so type becomes
          // FlatTeeUp or FlatTeeDn. The woffs suffix is added only at the catalogue lookup and
          // never appears in the spec.
          if (fmtap == "Up")
          {
            type = "FlatTeeUp";
          }
          else if (fmtap == "Down")
          {
            type = "FlatTeeDn";
          }

          Autodesk.Revit.DB.Parameter dw1 = elem.LookupParameter("Duct Width 1");
          if (dw1 != null)
          {
            w2 = dw1.AsDouble();

          }
          Autodesk.Revit.DB.Parameter dw2 = elem.LookupParameter("Duct Width 2");
          if (dw2 != null)
          {
            row = dw2.AsDouble();

          }
          Autodesk.Revit.DB.Parameter H11 = elem.LookupParameter("Duct Height");
          if (H11 != null)
          {
            h = H11.AsDouble();

          }

          // When the Size parameter's first and third dash fields differ, sw and swbDBL are
          // replaced by the number before the first 'x' of the first field, converted from
          // millimetres to feet. For example, "100" gives 100 / 25.4 / 12 ≈ 0.328 ft. The range
          // code then switches to the right end's code from getconsTee for the lookup below. The
          // Size text must have at least three dash fields.
          Autodesk.Revit.DB.Parameter T1 = elem.LookupParameter("Size");
          if (T1 != null)
          {
            string szlay = T1.AsString();
            string[] ss1 = szlay.Split(new char[] { '-' });
            if (ss1[0] != ss1[2])
            {
              string[] sss1 = ss1[0].Split(new char[] { 'x' });
              string dstr = sss1[0].Replace(" mm", "");
              sw = dstr + " mm";
              swbDBL = (Convert.ToDouble(dstr)) / 25.4 / 12;
              szstr = words3[0];
            }
          }

          // Width and height are written only when both were read as non-zero. A tee wider than
          // tall gets sw as its width and w as its height; otherwise the two are swapped.
          if (w2 != 0 && h != 0)
          {
            #region Some
            if (w2 > h)
            {
              if (dw1 != null && dw1.AsValueString() != swbDBL.ToString())
              {
                dw1.SetValueString(sw);
              }
              if (H11 != null && H11.AsValueString() != swDbl.ToString())
              {
                H11.SetValueString(w);
              }
            }
            else
            {
              if (dw1 != null && dw1.AsValueString() != swDbl.ToString())
              {
                dw1.SetValueString(w);
              }
              if (H11 != null && H11.AsValueString() != swbDBL.ToString())
              {
                H11.SetValueString(sw);
              }
            }
            #endregion
          }


          // The lookup uses type plus woffs, for example FlatTeeDn~3. Everything from here to the
          // end of the Tee case happens only when that node exists, including the Flipped setting,
          // the description, SecurityFittings and ModelNumber.
          curNode = ExtApp.getsizesnode(szstr, type + woffs);
          if (curNode != null)
          {
            XmlNode s1 = curNode["ShoulderMain"].FirstChild;
            string ss1 = s1.Value;

            string[] sss1 = ss1.Split(new char[] { ' ' });

            Autodesk.Revit.DB.Parameter TD = elem.LookupParameter("ShoulderMain");
            if (TD != null && TD.AsValueString() != sss1[0])
            {
              TD.SetValueString(ss1);

            }
            XmlNode s1a = curNode["Extention"].FirstChild;

            string ss1a = s1a.Value;
            string[] ss1aa = ss1a.Split(new char[] { ' ' });

            Autodesk.Revit.DB.Parameter TD1 = elem.LookupParameter("Extention");
            if (TD1 == null)
            {
              TD1 = elem.LookupParameter("Extension");
            }


            if (TD1 != null && TD1.AsValueString() != ss1aa[0])
            {
              TD1.SetValueString(ss1a);
            }
            XmlNode tp1 = curNode["PtNo"].FirstChild;
            string tpp1 = tp1.Value;

            string[] words4 = new string[0];
            words4 = tpp1.Split(new char[] { '-' });
            if (words4.Count() != 2)
            {
              words4 = new string[] { szstr, tpp1 };
            }


            Autodesk.Revit.DB.Parameter pdord = elem.LookupParameter("Jalvizo Spec");
            if (pdord != null && pdord.AsString() != szstr + "-" + tpp1 + "-" + type + "-" + ang + "-" + nums + "-" + opts)
            {
              pdord.Set(szstr + "-" + tpp1 + "-" + type + "-" + ang + "-" + nums + "-" + opts);

            }
            
            XmlNode s1b = curNode["ShoulderBranch"].FirstChild;
            string ss1b = s1b.Value;

            string[] sss1b = ss1b.Split(new char[] { ' ' });
            Autodesk.Revit.DB.Parameter SL = elem.LookupParameter("ShoulderBranch");
            if (SL != null && SL.AsValueString() != sss1b[0])
            {
              SL.SetValueString(ss1b);

            }

          // fmcapLR is NoFlip only when the fitting's location lies in an MEP space and its
          // JALVIZO_DATUM sub-component does not. Flip sets Flipped to Yes, and any other value
          // sets it to No.
          if (fmcapLR == "Flip")
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "Yes")
            {
              fc.Set(1);
            }
          }
          else
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "No")
            {
              fc.Set(0);
            }
          }

              // The tee's getPtno and getDesc add no angle text. Unlike the elbow, getDesc adds
              // screening text whenever opts contains E.
              string[] slen7 = new string[] { words4[0], words4[1], type, ang, nums, opts };
              XmlNode dn2 = curNode["Desc"].FirstChild;
              string n2 = dn2.Value;
              desc = getDesc(slen7, "Tee", n2);


              Autodesk.Revit.DB.Parameter mid = elem.LookupParameter("ModelReference");
              if (mid != null)
              {
                if (mid.AsString() != desc)
                {
                  mid.Set(desc);
                }
              }
              if (desc.Contains("Security Fittings"))
              {

                Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
                if (sf != null && sf.AsValueString() == "No")
                {

                    sf.Set(1);

                }
              }
              else
              {
                Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
                if (sf != null && sf.AsValueString() == "Yes")
                {
                  sf.Set(0);

                }
              }
              
              string cc = getPtno(slen7, "Tee");
              Autodesk.Revit.DB.Parameter mpo = elem.LookupParameter("ModelNumber");
              if (mpo != null)
              {
                if (mpo.AsString() != cc)
                {
                  mpo.Set(cc);
                }
              }

            }
          break;
        case "MultiPort":


          type = "";

          // MultiPort fittings only get their Flipped flag here, from getconsMulti. Nothing else
          // about them is written.
          string fmMLR = getconsMulti(id, doc, "Family");


          if (fmMLR == "Flip")
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "Yes")
            {
              fc.Set(1);
            }
          }
          else
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "No")
            {
              fc.Set(0);
            }
          }
          break;
        case "Union":
          // A union is treated as a joint. Its spec has five fields and no angle, for example
          // "MTD4-A12-Joint-0010-M". Its part number and description come straight from the Joint
          // node rather than from getPtno or getDesc.
          type = "Joint";

          curNode = ExtApp.getsizesnode(szstr, type);

          if (curNode != null)
          {
            XmlNode p1 = curNode["PtNo"].FirstChild;
            string pp1 = p1.Value;
            string udesc = curNode["Desc"].FirstChild.Value;         


            Autodesk.Revit.DB.Parameter mpord = elem.LookupParameter("Jalvizo Spec");
            // The spec is written before the AM suffix is added. It therefore keeps the catalogue
            // part number, while ModelNumber gets the suffixed one.
            if (mpord != null && mpord.AsString() != szstr + "-" + pp1 + "-" + type + "-" + nums + "-" + opts)
            {
              mpord.Set(szstr + "-" + pp1 + "-" + type + "-" + nums + "-" + opts);

            }
            if (opts.Contains('M'))
            {
              pp1 = pp1 + "AM";
              udesc = udesc + " Antimicrobial";
            }

            Autodesk.Revit.DB.Parameter mpo2 = elem.LookupParameter("ModelNumber");
            if (mpo2 != null && mpo2.AsString() != pp1)
            {
              mpo2.Set(pp1);
            }
            Autodesk.Revit.DB.Parameter mid = elem.LookupParameter("ModelReference");
            if (mid != null && mid.AsString() != udesc)
            {
              mid.Set(udesc);
            }

            // Here SecurityFittings follows the catalogue description text alone, because option F
            // adds nothing to udesc.
            if (udesc.Contains("Security Fittings"))
            {

              Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
              if (sf != null)
              {
                if (sf.AsValueString() == "No")
                {
                  sf.Set(1);
                }
              }
            }
            else
            {
              Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
              if (sf != null)
              {
                if (sf.AsValueString() == "Yes")
                {
                  sf.Set(0);
                }
              }
            }

          }

            // The union's Flipped flag is set from getconsMulti even when the range has no Joint
            // node.
            fmMLR = getconsMulti(id, doc, "Family");
            if (fmMLR == "Flip")
            {
              Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
              if (fc != null && fc.AsValueString() != "Yes")
              {
                fc.Set(1);
              }
            }
            else
            {
              Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
              if (fc != null && fc.AsValueString() != "No")
              {
                fc.Set(0);
              }
            }

          break;
          case "TapPerpendicular":

             
          type = "";

          string TOAWord = "Unknown";
          string fam = "JALVIZO Take-Off Adaptor";
          // A take-off adaptor needs both its MAIN and its BRANCH connectors connected. If either
          // is missing, a message is shown and nothing is written. barSize takes the name of the
          // first element that AllRefs lists on MAIN, and trunkSize the name of the first one on
          // BRANCH.
          ConnectorSet connectors = GetConnectors(elem);
          Connector mainCon = null;
          Connector breCon = null;
          string trunkSize = "";
          string barSize = "";
          
          foreach (Connector currentConnector in connectors)
          {
            if ((currentConnector.Description.ToUpper() == "MAIN") && (currentConnector.IsConnected == true))
            {
              mainCon = currentConnector;
            }
            if ((currentConnector.Description.ToUpper() == "BRANCH") && (currentConnector.IsConnected == true))
            {
              breCon = currentConnector;
            }
          }
          if (mainCon == null || breCon == null)
            {
              MessageBox.Show("TOA is not connected.");
              break;
            }
          else
          {
            ConnectorSet refCon = mainCon.AllRefs;
            ConnectorSetIterator roll = refCon.ForwardIterator();
            while (roll.MoveNext())
            {
              Connector currentCon = roll.Current as Connector;
              
              if (currentCon != null )
              {
                barSize = currentCon.Owner.Name;
                break;

              }
            }
            ConnectorSet refBr = breCon.AllRefs;
            ConnectorSetIterator rollBr = refBr.ForwardIterator();
            while (rollBr.MoveNext())
            {
              Connector currentCon = rollBr.Current as Connector;
              if (currentCon != null)
              {
                trunkSize = currentCon.Owner.Name;
                break;
              }
            }
          }

            string Gap = "0 mm";
            // When VisME3 or VisMEC3 already reads Yes, no adaptor parameter is changed. Otherwise
            // the names choose the adaptor. Trunk names with MM1, MM2 or MM3 give a 22 mm gap for
            // ME3 and 17 mm for MEC3, while MM4 gives 17.5 mm and 12.5 mm. The matching VisLayout
            // flag becomes Yes and the other becomes No. Both parameters must exist, since their
            // value strings are read directly.
            if (elem.LookupParameter("VisME3").AsValueString() == "Yes" || elem.LookupParameter("VisMEC3").AsValueString() == "Yes")
            {

            }
            else
            {
              if (trunkSize.Contains("MM1") || trunkSize.Contains("MM2") || trunkSize.Contains("MM3"))
              {
                // ME3 is tested before MEC3. A name containing MEC3 does not contain the letters
                // ME3 in a row, so the first test does not catch a MEC3 bar.
                if (barSize.Contains("ME3"))
                {
                  TOAWord = "ME3";
                  fam = "JALVIZO Elite 3 Take-Off Adaptor";
                  Autodesk.Revit.DB.Parameter LyME3 = elem.LookupParameter("VisLayoutME3");
                  if (LyME3 != null && LyME3.HasValue)
                  {
                    if (LyME3.AsValueString() != "Yes")
                    {
                      LyME3.Set(1);
                    }
                  }

                  Autodesk.Revit.DB.Parameter LyMEC3 = elem.LookupParameter("VisLayoutMEC3");
                  if (LyMEC3 != null && LyMEC3.HasValue)
                  {
                    if (LyMEC3.AsValueString() != "No")
                    {
                      LyMEC3.Set(0);
                    }
                  }
                  Gap = "22 mm";
                }
                else if (barSize.Contains("MEC3"))
                {
                  TOAWord = "MEC3";
                  fam = "JALVIZO Elite 3 Compact Take-Off Adaptor";

                  Autodesk.Revit.DB.Parameter LyMEC3 = elem.LookupParameter("VisLayoutMEC3");
                  if (LyMEC3 != null && LyMEC3.HasValue)
                  {
                    if (LyMEC3.AsValueString() != "Yes")
                    {
                      LyMEC3.Set(1);
                    }
                  }

                  Autodesk.Revit.DB.Parameter LyME3 = elem.LookupParameter("VisLayoutME3");
                  if (LyME3 != null && LyME3.HasValue)
                  {
                    if (LyME3.AsValueString() != "No")
                    {
                      LyME3.Set(0);
                    }
                  }
                  Gap = "17 mm";
                }
              }
              else if (trunkSize.Contains("MM4"))
              {
                if (barSize.Contains("ME3"))
                {
                  TOAWord = "ME3";
                  fam = "JALVIZO Elite 3 Take-Off Adaptor";

                  Autodesk.Revit.DB.Parameter LyME3 = elem.LookupParameter("VisLayoutME3");
                  if (LyME3 != null && LyME3.HasValue)
                  {
                    if (LyME3.AsValueString() != "Yes")
                    {
                      LyME3.Set(1);
                    }
                  }

                  Autodesk.Revit.DB.Parameter LyMEC3 = elem.LookupParameter("VisLayoutMEC3");
                  if (LyMEC3 != null && LyMEC3.HasValue)
                  {
                    if (LyMEC3.AsValueString() != "No")
                    {
                      LyMEC3.Set(0);
                    }
                  }
                  Gap = "17.5 mm";

                }
                else if (barSize.Contains("MEC3"))
                {
                  TOAWord = "MEC3";
                  fam = "JALVIZO Elite 3 Compact Take-Off Adaptor";
                  Autodesk.Revit.DB.Parameter LyMEC3 = elem.LookupParameter("VisLayoutMEC3");
                  if (LyMEC3 != null && LyMEC3.HasValue)
                  {
                    if (LyMEC3.AsValueString() != "Yes")
                    {
                      LyMEC3.Set(1);
                    }
                  }

                  Autodesk.Revit.DB.Parameter LyME3 = elem.LookupParameter("VisLayoutME3");
                  if (LyME3 != null && LyME3.HasValue)
                  {
                    if (LyME3.AsValueString() != "No")
                    {
                      LyME3.Set(0);
                    }
                  }
                  Gap = "12.5 mm";

                }
              }
              Autodesk.Revit.DB.Parameter gap1 = elem.LookupParameter("CLOffset");


            

              // With no known trunk and bar pair, Gap stays "0 mm", TOAWord stays "Unknown" and
              // fam keeps the general adaptor name, and these defaults are still written. CLOffset
              // is compared on its number and set with its unit.
              string[] szlay = Gap.Split(new char[] { ' ' });


              if (gap1 != null && gap1.HasValue)
              {
                if (gap1.AsValueString() != szlay[0])
                {
                  gap1.SetValueString(Gap);

                }
              }
              Autodesk.Revit.DB.Parameter mpord = elem.LookupParameter("Jalvizo Spec");

              // The adaptor spec is the word followed by -TOA-TOA and three empty fields, for
              // example "ME3-TOA-TOA---", which splits into six fields. ModelNumber becomes
              // "ME3TOA", or "UnknownTOA" when no pair matched.
              if (mpord != null && mpord.AsString() != TOAWord + "-TOA-TOA-" + "-" + "-")
              {
                mpord.Set(TOAWord + "-TOA-TOA-"+"-" + "-");
              }
              Autodesk.Revit.DB.Parameter mpord2 = elem.LookupParameter("ModelNumber");

              if (mpord2 != null && mpord2.AsString() != TOAWord + "TOA" )
              {
                mpord2.Set(TOAWord + "TOA"); 
              }
              Autodesk.Revit.DB.Parameter mpord3 = elem.LookupParameter("ModelReference");

              if (mpord3 != null && mpord3.AsString() != fam)
              {
                mpord3.Set( fam);
              }
            }
              
              break;
        case "Cap":
          type = "";

          // The cap's side is settled before the catalogue lookup because the node name depends on
          // it. Flip gives EndCoverLeft and Flipped Yes; anything else gives EndCoverRight and
          // Flipped No.
          string fmMLR2 = getconsMulti(id, doc, "Family");


          if (fmMLR2 == "Flip")
          {
            type = "EndCoverLeft";
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "Yes")
            {
              fc.Set(1);
            }
          }
          else
          {
            type = "EndCoverRight";
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "No")
            {
              fc.Set(0);
            }
          }

            curNode = ExtApp.getsizesnode(szstr, type);

            if (curNode != null)
            {
              XmlNode p1 = curNode["PtNo"].FirstChild;
              string pp1 = p1.Value;


              Autodesk.Revit.DB.Parameter mpord = elem.LookupParameter("Jalvizo Spec");

              if (mpord != null && mpord.AsString() != szstr + "-" + pp1 + "-" + type + "-" + nums + "-" + opts)
              {
                mpord.Set(szstr + "-" + pp1 + "-" + type + "-" + nums + "-" + opts);
              }


              XmlNode p1t = curNode["Desc"].FirstChild;
              string n2t = p1t.Value;

              if (opts.Contains('M'))
              {
                pp1 = pp1 + "AM";
                n2t = n2t + " Antimicrobial";
              }
              Autodesk.Revit.DB.Parameter mpo2 = elem.LookupParameter("ModelReference");
              if (mpo2 != null && mpo2.AsString() != n2t)
              {
                mpo2.Set(n2t);
              }

              Autodesk.Revit.DB.Parameter mpo3 = elem.LookupParameter("ModelNumber");
              if (mpo3 != null && mpo3.AsString() != pp1)
              {
                mpo3.Set(pp1);
              }

              // Quantity is forced to 1, but only when the cap's catalogue node was found.
              Autodesk.Revit.DB.Parameter Quan = elem.LookupParameter("Quantity");
              if (Quan != null && Quan.AsValueString() != "1")
              {
                Quan.Set(1);
              }
            }
      

            break;
        // TapAdjustable fittings are left as they are. Any other part type shows its name in a
        // message and is not changed.
        case "TapAdjustable":
          break;
        default:
          MessageBox.Show("Unknown Fitting type." + ptyp.ToString());
          break;

      } // End of Switch
      }


    }


    /// <summary>
    /// Joint redo
    /// </summary>
    /// <param name="elem"></param>
    /// <param name="doc"></param>
    /// <param name="id"></param>
    /// <param name="action"></param>
    public static void StuffitLayoutsReal(Element elem, Document doc, ElementId id, string action)
    {

      // StuffitLayoutsReal handles non-layout JALVIZO families. It does not read the catalogue
      // sizes or the saved settings. Instead it rebuilds description, part number,
      // SecurityFittings and screening clips from the Jalvizo Spec already on the element, and
      // sets Flipped from getconsMulti for elbows, tees, multiports, unions and caps. Its result
      // is the same for ADD and MOD.
      string opts = "";
      string nums = "";

      FamilyInstance fip = elem as FamilyInstance;
      if (fip == null)
      {
        return;
      }
      FamilySymbol fs;

      try
      {
        fs = fip.Symbol;
      }
      catch (Exception)
      {
        return;
      }

      if (fs.LookupParameter("Manufacturer") != null && fs.LookupParameter("Manufacturer").HasValue && fs.LookupParameter("Manufacturer").AsString().ToUpper().Contains("JALVIZO"))
      {
      Autodesk.Revit.DB.Parameter datum = elem.LookupParameter("Datum");
      // Unlike the layout path, Datum is written here only when the parameter is not read-only.
      if ((datum != null) && (!datum.IsReadOnly) && datum.HasValue)
      {
        if (datum.AsValueString()=="No")
        {
          datum.Set(1);
        }
      }

      Autodesk.Revit.DB.Parameter Parangle = elem.LookupParameter("Angle");
      if (Parangle != null && Parangle.HasValue)
      {
        // nums is first set from the Angle text without its degree sign. The Elbow and Tee cases
        // replace it with the spec's nums field before using it.
        nums = Parangle.AsValueString();
        nums = nums.Replace("°", "");
      }


      PartType ptyp = (fip.MEPModel as MechanicalFitting).PartType;
      string newDesc = "";
      switch (ptyp.ToString())
      {
        case "Elbow":
          string rg = "";
          string type = "";

         

          // An elbow on this path gets its Flipped flag from getconsMulti, not from the
          // INT/EXT/Up/Down result used on the layout path.
          string fm = getconsMulti(id, doc, "Family");
          if (fm == "Flip")
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "Yes")
            {
              fc.Set(1);
            }
          }
          else
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "No")
            {
              fc.Set(0);
            }
          }

          string[] word2 = new string[0];
          Autodesk.Revit.DB.Parameter mpord = elem.LookupParameter("Jalvizo Spec");
          if (mpord != null && mpord.HasValue)
          {
            word2 = mpord.AsString().Split(new char[] { '-' });

          }
          else
          {
            MessageBox.Show("Cannot identify Jalvizo Spec.");
            break;
          }
          // A six-field spec written by StuffitLayouts, such as "MTD4-A12-AngleExt-135-0010-EF",
          // gives range MTD4 and type AngleExt. A five-field spec takes its type from the second
          // field, and any other count leaves range and type empty. nums and opts are the last two
          // fields. The whole split array goes to getDesc and getPtno, so field 1 is the part
          // number and field 3 the angle.
          if (word2.Count() == 6)
          {
            rg = word2[0];
            type = word2[2];
          }
          else if (word2.Count() == 5)
          {
            rg = word2[0];
            type = word2[1];
          }

          nums = word2[word2.Count() - 2];
          opts = word2[word2.Count() - 1];

          string pnr = "";
          // The catalogue node is found from the spec's range and type, and its description is the
          // base for getDesc. Without a node, the description, part number and SecurityFittings
          // keep their values, and the case ends before any clip is touched.
          XmlNode curNodeA = ExtApp.getsizesnode(rg, type);


            if (curNodeA != null)
            {
              XmlNode p1r = curNodeA["Desc"].FirstChild;
              pnr = p1r.Value;

              newDesc = getDesc(word2, "Elbow", pnr);


              Autodesk.Revit.DB.Parameter md = elem.LookupParameter("ModelReference");
              if (md != null && md.AsString() != newDesc)
              {
                md.Set(newDesc);
              }

             
              string npno = getPtno(word2, "Elbow");
              Autodesk.Revit.DB.Parameter mid = elem.LookupParameter("ModelNumber");
              if (mid != null && mid.AsString() != npno)
              {
                mid.Set(npno);
              }

              if (newDesc.Contains("Security Fittings"))
              {

                Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
                if (sf != null)
                {
                  if (sf.AsValueString() == "No")
                  {
                    sf.Set(1);
                  }
                }
              }
              else
              {
                Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
                if (sf != null)
                {
                  if (sf.AsValueString() == "Yes")
                  {
                    sf.Set(0);
                  }
                }
              }
              


            }
          


          // The third character of the spec's nums field is read as the extension length. With nums
          // "001W" the digit '1' gives extlen = 1; a shorter nums leaves it at 0. Without a
          // catalogue node the fitting is left as it is.
          int extlen = 0;
          if (nums.Length > 2)
          {
            extlen = System.Convert.ToInt16(nums.Substring(2, 1));
          }
          if (curNodeA == null)
          {
            break;
          }
          string s12 = curNodeA.ParentNode["ScreeningExt"].Attributes[0].Value;
          ExtApp.deleteclips(elem.Id, doc);
          // Here an external angle is recognised by the built description containing "External
          // Angle" rather than by the type field. Otherwise the screening rules match
          // StuffitLayouts. No joint clips are added on this path.
          if (newDesc.Contains("External Angle") == true)
          {
            if (opts.Contains('E') == true && extlen > 0)
            {
              double length1 = Convert.ToDouble(extlen);
              length1 = Math.Round(length1, 2);

              if (length1 > 0 && s12 != "None")
              {
                ExtApp.addclipsLen(elem.Id, doc, s12, "(A)", length1, 1, "Fitting", pnr + " Screening", s12);
              }
            }
          }

          
          break;
        case "Tee":

         


          string rgb = "";
          type = "";
          string fmt = getconsMulti(id, doc, "Family");
          if (fmt == "Flip")
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "Yes")
            {
              fc.Set(1);
            }
          }
          else
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "No")
            {
              fc.Set(0);
            }
          }

          string[] word4a = new string[0];
          // A tee takes range and type from the spec's first and third fields, so
          // "MTD4-B7-FlatTeeUp--0010-G" gives MTD4 and FlatTeeUp. The "~3" suffix used by the
          // layout lookup is not stored in the spec, so a reducing tee is looked up by its plain
          // type name here. Unlike the elbow, a tee spec must have at least three fields.
          Autodesk.Revit.DB.Parameter mpordb = elem.LookupParameter("Jalvizo Spec");
          if (mpordb != null && mpordb.HasValue)
          {
            word4a = mpordb.AsString().Split(new char[] { '-' });
            rgb = word4a[0];
            type = word4a[2];
            nums = word4a[word4a.Count() - 2];
            opts = word4a[word4a.Count() - 1];
          }
          else
          {
            MessageBox.Show("Cannot identify Jalvizo Spec.");
            break;
          }

          string pn = "";
          XmlNode curNodeB = ExtApp.getsizesnode(rgb, type);

          if (curNodeB != null)
              {
                XmlNode p1t = curNodeB["Desc"].FirstChild;
                pn = p1t.Value;

                newDesc = getDesc(word4a, "Tee", pn);


                {
                  Autodesk.Revit.DB.Parameter md = elem.LookupParameter("ModelReference");
                  if (md != null && md.AsString() != newDesc)
                  {
                    md.Set(newDesc);
                  }
                }


                string npno = getPtno(word4a, "Tee");


                {
                  Autodesk.Revit.DB.Parameter mid = elem.LookupParameter("ModelNumber");
                  if (mid != null && mid.AsString() != npno)
                  {
                    mid.Set(npno);
                  }
                }
                if (newDesc.Contains("Security Fittings"))
                {

                  Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
                  if (sf != null)
                  {
                    if (sf.AsValueString() == "No")
                    {
                      sf.Set(1);
                    }
                  }
                }
                else
                {
                  Autodesk.Revit.DB.Parameter sf = elem.LookupParameter("SecurityFittings");
                  if (sf != null)
                  {
                    if (sf.AsValueString() == "Yes")
                    {
                      sf.Set(0);
                    }
                  }
                }
                
              }
           
          break;
        // On this path, MultiPort, Union and Cap fittings only get their Flipped flag.
        case "MultiPort":


          rgb = "";
          type = "";

          string fmMLR = getconsMulti(id, doc, "Family");


          if (fmMLR == "Flip")
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "Yes")
            {
              fc.Set(1);
            }
          }
          else
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "No")
            {
              fc.Set(0);
            }
          }
          break;
          case "Union":
          rgb = "";
          type = "";

            fmMLR = getconsMulti(id, doc, "Family");
            if (fmMLR == "Flip")
            {
              Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
              if (fc != null && fc.AsValueString() != "Yes")
              {
                fc.Set(1);
              }
            }
            else
            {
              Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
              if (fc != null && fc.AsValueString() != "No")
              {
                fc.Set(0);
              }
            }
            break;
          case "TapPerpendicular":
          rgb = "";
            type = "";
            // The adaptor case only finds its MAIN and BRANCH connections. Here trunkSize comes
            // from MAIN and barSize from BRANCH, and no parameter is written afterwards.
            ConnectorSet connectors = GetConnectors(elem);
            Connector mainCon = null;
            Connector breCon = null;
            string trunkSize = "";
            string barSize = "";
           
            foreach (Connector currentConnector in connectors)
            {
              if ((currentConnector.Description.ToUpper() == "MAIN") && (currentConnector.IsConnected == true))
              {
                mainCon = currentConnector;
              }
              if ((currentConnector.Description.ToUpper() == "BRANCH") && (currentConnector.IsConnected == true))
              {
                breCon = currentConnector;
              }
            }
            if (mainCon == null || breCon == null)
            {
              MessageBox.Show("TOA is not connected.");
            
          }
            else
            {
              ConnectorSet refCon = mainCon.AllRefs;
              ConnectorSetIterator roll = refCon.ForwardIterator();
              while (roll.MoveNext())
              {
                Connector currentCon = roll.Current as Connector;
                if (currentCon != null)
                {
                  trunkSize = currentCon.Owner.Name;
                  break;

                }
              }
              ConnectorSet refBr = breCon.AllRefs;
              ConnectorSetIterator rollBr = refBr.ForwardIterator();
              while (rollBr.MoveNext())
              {
                Connector currentCon = rollBr.Current as Connector;
                if (currentCon != null)
                {
                  barSize = currentCon.Owner.Name;
                  break;
                }
              }
            }
         break;
        case "Cap":
          rgb = "";
          type = "";

          string fmMLR2 = getconsMulti(id, doc, "Family");


          if (fmMLR2 == "Flip")
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "Yes")
            {
              fc.Set(1);
            }
          }
          else
          {
            Autodesk.Revit.DB.Parameter fc = elem.LookupParameter("Flipped");
            if (fc != null && fc.AsValueString() != "No")
            {
              fc.Set(0);
            }
          }
          break;
        case "TapAdjustable":
          break;
        default:
          MessageBox.Show("Unknown Fitting type." + ptyp.ToString());
          break;

      } // End of Switch
      }


    }

    public static string getPtno(string[] PTNOwords, string type)
    {
      // getPtno builds a part number from split spec fields. For Elbow and Tee, field 1 is the
      // base, field 3 the angle and field 5 the option letters. For Trunk, field 0 is the range,
      // field 1 a four-character code and field 2 the options. Elbow is tested on its own; Tee,
      // Trunk and any other type form one chain. A type such as Joint gives an empty string.
      string RetPtno = "";

      if (type == "Elbow")
      {
        string rg = PTNOwords[0];
        string pA = PTNOwords[1];
        string pB = PTNOwords[2];
        string ang = PTNOwords[3];
        string nums = PTNOwords[4];
        string pE = "";
        string pD = "";
        string pC = "";
        string pF = "";
        if (nums.Length == 4)
        {
          pE = nums.Substring(0, 1);
          pD = nums.Substring(1, 1);
          pC = nums.Substring(2, 1);
          pF = nums.Substring(3, 1);
        }
        string fm = "";
        string opts = PTNOwords[5];

        // Suffixes are appended in a fixed order: AM, then FP with the angle, then -DG, then -SF.
        // Base "A12" with angle "135" and opts "GF" gives "A12FP135-DG-SF".
        string ptno = pA;
        if (opts.Contains('M'))
        {
          ptno = ptno + "AM";
        }
        if (ang != "" && Convert.ToDouble(ang) > 95)
        {
          ptno = ptno + "FP" + ang;
        }
        ptno = ptno + fm;
        if (opts.Contains('G'))
        {
          ptno = ptno + "-DG";
        }
        if (opts.Contains('F'))
        {
          ptno = ptno + "-SF";
        }
        RetPtno = ptno;
      }

      if (type == "Tee")
      {
        string rg = PTNOwords[0];
        string pA = PTNOwords[1];
        string pB = PTNOwords[2];
        string ang = PTNOwords[3];
        string nums = PTNOwords[4];
        string pE = "";
        string pD = "";
        string pC = "";
        string pF = "";
        if (nums.Length == 4)
        {
          pE = nums.Substring(0, 1);
          pD = nums.Substring(1, 1);
          pC = nums.Substring(2, 1);
          pF = nums.Substring(3, 1);
        }
        string fm = "";
        string opts = PTNOwords[5];

        string ptno = pA;
        if (opts.Contains('M'))
        {
          ptno = ptno + "AM";
        }
        ptno = ptno + fm;
        if (opts.Contains('G'))
        {
          ptno = ptno + "-DG";
        }
        if (opts.Contains('F'))
        {
          ptno = ptno + "-SF";
        }
        RetPtno = ptno;
      }
      else if (type == "Trunk")
      {
        string rg = PTNOwords[0];
        string pA = PTNOwords[1];
        string pE = "";
        string pD = "";
        string pC = "";
        string pF = "";
        if (pA.Length == 4)
        {
          pE = pA.Substring(0, 1);
          pD = pA.Substring(1, 1);
          pC = pA.Substring(2, 1);
          pF = pA.Substring(3, 1);
        }
        string opts = PTNOwords[2];

        string fm = "";
        // The fourth character of the trunk code picks the colour suffix: G adds LGL and C adds C.
        // Any other character, or a code that is not four characters long, adds nothing.
        if (pF == "G")
        {
          fm = "LGL";
        }
        else if (pF == "C")
        {
          fm = "C";
        }
        string ptno = rg;
        if (opts.Contains('M'))
        {
          ptno = ptno + "AM";
        }
        ptno = ptno + fm;
        // With option S, ranges MM1 to MM4 replace their first two characters with MMS and keep
        // the rest of ptno. Range MM2 with opts "MS" goes from "MM2AM" to "MMS2AM". Other ranges
        // get -SA instead.
        if (opts.Contains('S'))
        {
          if (rg == "MM1" || rg == "MM2" || rg == "MM3" || rg == "MM4")
          {
            string rgout2 = ptno.Substring(2);
            ptno = "MMS" + rgout2;
          }
          else
          {
            ptno = ptno + "-SA";
          }
        }
        if (opts.Contains('G'))
        {
          ptno = ptno + "-DG";
        }
        if (opts.Contains('F'))
        {
          ptno = ptno + "-SF";
        }
        RetPtno = ptno;
      }
      return RetPtno;

    }

    public static string getDesc(string[] PTNOwords, string type, string OrgTxt)
    {
      // getDesc starts from the catalogue description OrgTxt and appends option text in a fixed
      // order, ending with a full stop. It reads fields by the same positions as getPtno. A type
      // other than Elbow, Tee, Trunk or Joint returns OrgTxt unchanged, without the full stop.
      string RetDesc = OrgTxt;

      if (type == "Elbow")
      {
        string rg = PTNOwords[0];
        string pA = PTNOwords[1];
        string pB = PTNOwords[2];
        string ang = PTNOwords[3];
        string nums = PTNOwords[4];
        string pE = "";
        string pD = "";
        string pC = "";
        string pF = "";
        if (nums.Length == 4)
        {
          pE = nums.Substring(0, 1);
          pD = nums.Substring(1, 1);
          pC = nums.Substring(2, 1);
          pF = nums.Substring(3, 1);
        }
        string fm = "";
        string opts = PTNOwords[5];

        string desc = RetDesc;



        // For an elbow, OrgTxt "Angle" with ang "135" and opts "MF" gives "Angle Antimicrobial,
        // Fabricated angle 135°, + Security Fittings." Callers search for that Security Fittings
        // text to set the SecurityFittings flag.
        if (opts.Contains('M'))
        {
          desc = desc + " Antimicrobial,";
        }
        if (ang != "" && Convert.ToDouble(ang) > 95)
        {
          desc = desc + " Fabricated angle " + ang + "°,";
        }
        desc = desc + fm;
        if (opts.Contains('G'))
        {
          desc = desc + " + Data Guides";
        }
        if (opts.Contains('F'))
        {
          desc = desc + " + Security Fittings";
        }
        // Elbow screening text needs both option E and a part-number field of exactly "E". The tee
        // below adds it for option E alone.
        if (opts.Contains('E') && pA == "E")
        {
          desc = desc + " + To include Ext Screening";
        }

        RetDesc = desc + ".";
      }

      if (type == "Tee")
      {
        string rg = PTNOwords[0];
        string pA = PTNOwords[1];
        string pB = PTNOwords[2];
        string ang = PTNOwords[3];
        string nums = PTNOwords[4];
        string pE = "";
        string pD = "";
        string pC = "";
        string pF = "";
        if (nums.Length == 4)
        {
          pE = nums.Substring(0, 1);
          pD = nums.Substring(1, 1);
          pC = nums.Substring(2, 1);
          pF = nums.Substring(3, 1);
        }
        string fm = "";
        string opts = PTNOwords[5];

       
        string desc = RetDesc;
        if (opts.Contains('M'))
        {
          desc = desc + " Antimicrobial, ";
        }

        desc = desc + fm;
        if (opts.Contains('G'))
        {
          desc = desc + " + Data Guides";
        }
        if (opts.Contains('F'))
        {
          desc = desc + " + Security Fittings";
        }
        if (opts.Contains('E'))
        {
          desc = desc + " + To include Ext Screening";
        }

        RetDesc = desc + ".";
      }
      else if (type == "Trunk")
      {
        string rg = PTNOwords[0];
        string pA = PTNOwords[1];
        string pE = "";
        string pD = "";
        string pC = "";
        string pF = "";
        if (pA.Length == 4)
        {
          pE = pA.Substring(0, 1);
          pD = pA.Substring(1, 1);
          pC = pA.Substring(2, 1);
          pF = pA.Substring(3, 1);
        }
        string opts = PTNOwords[2];

        string fm = "";
        // The Trunk and Joint colour words come from the fourth character of field 1, as in
        // getPtno's Trunk suffix: G gives Light Grey and C gives Charcoal.
        if (pF == "G")
        {
          fm = " Light Grey,";
        }
        else if (pF == "C")
        {
          fm = " Charcoal,";
        }
        string desc = RetDesc;
        if (opts.Contains('M'))
        {
          desc = desc + " Antimicrobial,";
        }
        desc = desc + fm;
        if (opts.Contains('G'))
        {
          desc = desc + " + Data Guides";
        }
        if (opts.Contains('F'))
        {
          desc = desc + " + Security Fittings";
        }
        if (opts.Contains('S'))
        {

          desc = desc + " + Self Adhesive";

        }
        RetDesc = desc + ".";

      }
      else if (type == "Joint")
      {
        string rg = PTNOwords[0];
        string pA = PTNOwords[1];
        string pE = "";
        string pD = "";
        string pC = "";
        string pF = "";
        if (pA.Length == 4)
        {
          pE = pA.Substring(0, 1);
          pD = pA.Substring(1, 1);
          pC = pA.Substring(2, 1);
          pF = pA.Substring(3, 1);
        }
        string opts = PTNOwords[2];


        string fm = "";
        if (pF == "G")
        {
          fm = " Light Grey,";
        }
        else if (pF == "C")
        {
          fm = " Charcoal,";
        }
        string desc = RetDesc;
        if (opts.Contains('M'))
        {
          desc = desc + " Antimicrobial,";
        }
        desc = desc + fm;
        if (opts.Contains('G'))
        {
          desc = desc + " + Data Guides";
        }
        if (opts.Contains('F'))
        {
          desc = desc + " + Security Fittings";
        }
        

        RetDesc = desc + ".";
      }



      return RetDesc;

    }

    public static void stuffitfittingAdd(ElementId id,Document doc,string action)
    {
      // Incmd is set to true on every call, before the element is checked, and nothing in this
      // class sets it back. Ids that no longer resolve to an element, and elements that are not
      // family instances, are skipped. An element Name containing LAYOUT in any case goes to
      // StuffitLayouts, and any other name goes to StuffitLayoutsReal. Both apply the JALVIZO
      // Manufacturer check themselves.
      Element elem = doc.GetElement(id);

      Incmd = true;

      FamilyInstance fip = elem as FamilyInstance;
      if (fip == null)
      {
        return;
      }

      if (elem.Name.ToUpper().Contains("LAYOUT") == false)
      {
        StuffitLayoutsReal(elem, doc, id,action);
      }
      else
      {
        StuffitLayouts(elem, doc, id,action); // ADD STUFF TO THE LAYOUTS ONLY
      }
    }

    public static Room GetRoomOfPoint(Document doc, XYZ point)
    {
      // Returns the first room, in collector order, that IsPointInRoom accepts, or null when none
      // does. Every call walks all rooms in the document.
      Room ret = null;

      // get the rooms in the model
      FilteredElementCollector collector
         = new FilteredElementCollector(doc);
      collector.OfCategory(BuiltInCategory.OST_Rooms);
      Room room = null;
      foreach (Element e in collector)
      {
        room = e as Room;

        if (null != room)
        {
          // see if this room contains the point!
          if (room.IsPointInRoom(point))
          {
            ret = room;
            break;
          }
        }
      }
      return ret;
    }

    public static Space GetSpaceOfPoint(Document doc, XYZ point)
    {
      // The same search over MEP spaces, using IsPointInSpace. The orientation helpers call it for
      // each connector and each datum, so every fitting processed costs several passes over all
      // spaces. A null result is what those helpers treat as lying outside.
      Space ret = null;

      // get the spaces in the model
      FilteredElementCollector collector
         = new FilteredElementCollector(doc);
      collector.OfCategory(BuiltInCategory.OST_MEPSpaces);
      Space room = null;
      foreach (Element e in collector)
      {
        room = e as Space;

        if (null != room)
        {
          // see if this space contains the point!
          if (room.IsPointInSpace(point))
          {
            ret = room;
            break;
          }
        }
      }
      return ret;
    }


    /// <summary>
    /// Get the center of an element
    /// </summary>
    /// <param name="elem"></param>
    /// <returns></returns>
    public static XYZ GetElementCenter(Element elem)
    {

      // get the bounding box
      BoundingBoxXYZ boundingBox = elem.get_BoundingBox(null);

      // use that bounding box to find the true center
      XYZ center = (boundingBox.Max + boundingBox.Min) * 0.5;

      // The centre is the midpoint of the model bounding box's corners, so min (0,0,0) and max
      // (2,4,6) give (1,2,3). Passing null to get_BoundingBox asks for the model box rather than a
      // view's.
      return center;
    }

    /// <summary>
    /// Check if two doubles are the same with an epsilon value
    /// </summary>
    /// <param name="d1"></param>
    /// <param name="d2"></param>
    /// <returns></returns>
    public static bool numsame(double d1, double d2)
    {
      // Unlike sameDbl, the tolerance here is 1e-7 and inclusive, so values exactly 1e-7 apart
      // count as the same. getcons and getconselbow use it to skip connectors that are level with
      // the fitting's location.
      double epsilon = 0.0000001;
      if (Math.Abs(d1 - d2) <= epsilon)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Get the orientations of a particular fitting Fam or layout - not for Tee
    /// </summary>
    /// <param name="id"></param>
    /// <param name="doc"></param>
    /// <param name="Typ"></param>
    /// <returns></returns>
    public static string getcons(ElementId id, Document doc, string Typ)
    {
      // getcons classifies an elbow-shaped fitting and handles only Typ "Family"; any other value
      // returns an empty string. It records each connector's height and MEP space. The first
      // connector outside every space ends the method with "Out". The connectors described LEFT
      // and TOP must both exist, because their origins are read later.
      string retcons = "";

      bool allsame = true;

      Element elem = doc.GetElement(id);
      ElementId spaceid = null;
      ConnectorSetIterator csi = null;
      XYZ facevec;
      XYZ facingvec;
      Connector conleft = null;
      Connector condwn = null;
      if (Typ == "Family")
      {
        FamilyInstance fi = doc.GetElement(id) as FamilyInstance;
        ICollection<ElementId> originIDS = fi.GetSubComponentIds();
        Space originspace = null;
        facevec = fi.HandOrientation;
        facingvec = fi.FacingOrientation;
        Location fiLoc = fi.Location;
        XYZ fiCent = (fiLoc as LocationPoint).Point;
        double fiZ = fiCent.Z;

        csi = fi.MEPModel.ConnectorManager.Connectors.ForwardIterator();

        List<double> zs = new List<double>();

        while (csi.MoveNext())
        {
          Connector con = csi.Current as Connector;

          XYZ conP = con.Origin; // connector location
          string condescrip = con.Description.ToUpper();
          if (condescrip == "LEFT")
          {
            conleft = con;
          }
          if (condescrip == "TOP")
          {
            condwn = con;
          }


          double cZ = conP.Z;
          zs.Add(cZ);


          Space sp = GetSpaceOfPoint(doc, conP); // connector in space
          if (sp == null)
          {
            return "Out";// no space
          }
          else
          {
            // allsame stays true only while every connector lies in the same space as the first
            // one.
            if (spaceid == null)
            {
              spaceid = sp.Id;
            }
            else
            {
              if (spaceid != sp.Id)
              {
                allsame = false;
              }
            }
          }
        }
        // The fitting counts as level when every connector height rounds, through ExtApp.Roundit,
        // to the same value as the first connector's height.
        bool sameTest = true;
        for (int i = 1; i < zs.Count; i++)
        {
          double v1 = zs[0];
          double v2 = zs[i];
          if (ExtApp.Roundit(v1) != ExtApp.Roundit(v2))
          {
            sameTest = false;
          }
        }
        if (sameTest == true)// not angled
        {
          XYZ leftP = conleft.Origin; // connector location 
          double lZ = leftP.Z;


          XYZ dwnP = condwn.Origin; // connector location 
          double topZ = dwnP.Z;
          // For a level fitting in one space, the first JALVIZO_DATUM sub-component decides. If it
          // lies in the connectors' space the result is INT. A datum in another space, one outside
          // all spaces, or no such sub-component gives EXT. A level fitting whose connectors span
          // several spaces returns an empty string, which the elbow case turns into AngleInt.
          if (allsame == true)
          {
            Location curLoc = fi.Location;
            XYZ curPos = (curLoc as LocationPoint).Point;

            if (originIDS.Count < 1)
            {
            }
            else
            {
              foreach (ElementId curO in originIDS)
              {
                Element elemo = doc.GetElement(curO);
                if (elemo.Name.ToUpper() == "JALVIZO_DATUM")
                {
                  Location elemOLoc = elemo.Location;
                  XYZ elemOPos = (elemOLoc as LocationPoint).Point;
                  originspace = GetSpaceOfPoint(doc, elemOPos); // connector in space

                  break;
                }
              }                  

            }


            if (originspace == null)
            {
              retcons = "EXT";

            }
            else if (originspace.Id == spaceid)
            {
              retcons = "INT";


            }
            else
            {
              retcons = "EXT";


            }
          }
        }
        else // angled
        {
          // For a sloped fitting, each connector height is compared with the location's height.
          // Heights within numsame's tolerance are skipped, and the last differing connector
          // decides the result. A location at 10 with connectors at 10 and 10.5 gives Up. When
          // JALVIZO_DATUM_BACK lies in a space, raw heights are compared; otherwise their Roundit
          // values are. If every height matches, the result stays empty.
          if (originIDS.Count < 1)
          {
          }
          else
          {
            foreach (ElementId curO in originIDS)
            {
              Element elemo = doc.GetElement(curO);
              if (elemo.Name.ToUpper() == "JALVIZO_DATUM_BACK")
              {
                Location elemOLoc = elemo.Location;
                XYZ elemOPos = (elemOLoc as LocationPoint).Point;
                originspace = GetSpaceOfPoint(doc, elemOPos); // connector in space

                break;
              }
            }
          }


          if (originspace != null)
          {
            XYZ leftP = conleft.Origin; // connector location 
            double lZ = leftP.Z;


            XYZ dwnP = condwn.Origin; // connector location 
            double topZ = dwnP.Z;
            string tout = "";
            for (int i = 0; i < zs.Count; i++)
            {
              double cZ = zs[i];
              if (numsame(cZ, fiZ) == true)
              {
                // ignore this zs reading
              }
              else if (cZ > fiZ)
              {
                tout = "Up";
                retcons = "Up";
              }
              else
              {
                tout = "Down";
                retcons = "Down";
              }

            }


          }
          else
          {
            XYZ leftP = conleft.Origin; // connector location 
            double lZ = leftP.Z;


            XYZ dwnP = condwn.Origin; // connector location 
            double topZ = dwnP.Z;
            string tout = "";
            for (int i = 0; i < zs.Count; i++)
            {
              double cZ = zs[i];
              if (numsame(cZ, fiZ) == true)
              {
                // ignore this zs reading
              }
              else if (ExtApp.Roundit(cZ) > ExtApp.Roundit(fiZ))
              {
                tout = "Up";
                retcons = "Up";
              }
              else
              {
                tout = "Down";
                retcons = "Down";
              }

            }

          }
        }
      }

      return retcons;
    }

    /// <summary>
    /// Get the orientations of a particular fitting Fam or layout - not for Tee
    /// </summary>
    /// <param name="id"></param>
    /// <param name="doc"></param>
    /// <param name="Typ"></param>
    /// <returns></returns>
    public static string getconsMulti(ElementId id, Document doc, string Typ)
    {
      // getconsMulti finds three spaces: the one holding the fitting's location point, the one
      // holding the JALVIZO_DATUM sub-component and the one holding JALVIZO_DATUM_BACK. When
      // several sub-components share a name, the last one wins. Only Typ "Family" is handled;
      // other values give an empty string.
      string retcons = "";

      Element elem = doc.GetElement(id);

      ConnectorSetIterator csi = null;
      XYZ facevec;
      XYZ facingvec;
      if (Typ == "Family")
      {
      FamilyInstance fi = doc.GetElement(id) as FamilyInstance;
      ICollection<ElementId> originIDS = fi.GetSubComponentIds();
      Space originspace = null;
      Space datSpace = null;
      Space backdatSpace = null;
      facevec = fi.HandOrientation;
      facingvec = fi.FacingOrientation;
      Location fiLoc = fi.Location;
      XYZ fiCent = (fiLoc as LocationPoint).Point;
      datSpace = GetSpaceOfPoint(doc, fiCent); // of fitting

      double fiZ = fiCent.Z;

      csi = fi.MEPModel.ConnectorManager.Connectors.ForwardIterator();

      List<double> zs = new List<double>();
      if (originIDS.Count < 1)
      {
      }
      else
      {
        foreach (ElementId curO in originIDS)
        {
          Element elemo = doc.GetElement(curO);
          if (elemo.Name.ToUpper() == "JALVIZO_DATUM_BACK")
          {
            Location elemOLoc = elemo.Location;
            XYZ elemOPos = (elemOLoc as LocationPoint).Point;
            backdatSpace = GetSpaceOfPoint(doc, elemOPos); // back
          }
          if (elemo.Name.ToUpper() == "JALVIZO_DATUM")
          {
            Location elemOLoc = elemo.Location;
            XYZ elemOPos = (elemOLoc as LocationPoint).Point;
            originspace = GetSpaceOfPoint(doc, elemOPos); // connector in space
          }
        }
      }
      // Taken together, these cases give NoFlip exactly when the location lies in a space and the
      // front datum does not; the back datum makes no difference. Every other combination gives
      // Flip, including any fitting whose location is outside every space.
      if (datSpace != null && originspace != null && backdatSpace != null)
      {
        retcons = "Flip";
      }
      else if (datSpace != null && originspace != null && backdatSpace == null) // none behind
      {
        retcons = "Flip";
      }
      else if (datSpace != null && originspace == null && backdatSpace == null) // none behind
      {
        retcons = "NoFlip";
      }
      else if (datSpace == null && originspace == null && backdatSpace == null) //none anywhere
      {
        retcons = "Flip";
      }
      else if (datSpace != null && originspace == null && backdatSpace != null) // none both front diag
      {
        retcons = "NoFlip";
      }
      else // none both front diag
      {
        retcons = "Flip";
      }
      }



      return retcons;
    }


    /// <summary>
    /// Get the orientations of a particular fitting fam inst or layout Elbow
    /// </summary>
    /// <param name="id"></param>
    /// <param name="doc"></param>
    /// <param name="Typ"></param>
    /// <returns></returns>
    public static string getconselbow(ElementId id, Document doc, string Typ)
    {
      // getconselbow looks only at the first two connectors. When their heights are exactly equal,
      // with no tolerance, the midpoint of the line between them is tested against the spaces:
      // inside gives INT and outside gives EXT. Otherwise the last-differing-connector rule from
      // getcons gives Up or Down. It needs at least two connectors, far enough apart for
      // Line.CreateBound.
      string retcons = "";
      Element elem = doc.GetElement(id);
      ConnectorSetIterator csi = null;
      if (Typ == "Family")
      {
        FamilyInstance fi = doc.GetElement(id) as FamilyInstance;
        XYZ facevec = fi.HandOrientation;
        XYZ facingvec = fi.FacingOrientation;
        Location fiLoc = fi.Location;
        XYZ fiCent = (fiLoc as LocationPoint).Point;
        double fiZ = fiCent.Z;

        csi = fi.MEPModel.ConnectorManager.Connectors.ForwardIterator();
        List<XYZ> xyzs = new List<XYZ>(); // connector locations
        List<double> zs = new List<double>();

        while (csi.MoveNext())
        {
          Connector con = csi.Current as Connector;
          XYZ conP = con.Origin;
          xyzs.Add(conP);
          zs.Add(conP.Z);


        }
        XYZ conP1 = xyzs[0];
        XYZ conP2 = xyzs[1];
        bool sameTest = false;

        if (conP1.Z == conP2.Z)
        {
          sameTest = true;
        }
        if (sameTest == true)// not angled
        {
          Line bitw = Line.CreateBound(conP1, conP2);
          XYZ midpoint = Util.Midpoint(bitw);
          Space curSpace = null;
          curSpace = GetSpaceOfPoint(doc, midpoint); // of midpoint


          if (curSpace == null)
          {
            retcons = "EXT";

          }
          else
          {
            retcons = "INT";

          }
        }
        else // angled
        {
          string tout = "";
          for (int i = 0; i < zs.Count; i++)
          {
            double cZ = zs[i];
            if (numsame(cZ, fiZ) == true)
            {
              // ignore this zs reading
            }
            else if (cZ > fiZ)
            {
              tout = "Up";
              retcons = "Up";
            }
            else
            {
              tout = "Down";
              retcons = "Down";
            }

          }

        }



      }

      return retcons;
    }


    /// <summary>
    /// Get the orientations of a particular Tee family
    /// </summary>
    /// <param name="id"></param>
    /// <param name="doc"></param>
    /// <param name="Typ"></param>
    /// <returns></returns>
    public static List<String> getconsTee(ElementId id, Document doc, string Typ)
    {
      // getconsTee returns a three-item list: branch direction, side (Flip or NoFlip) and the
      // dash-joined range codes of the right, left and branch ducts. For a Typ other than
      // "Family", all three items are empty strings. Connectors described RIGHT, LEFT and BRANCH
      // must all exist, because their IsConnected values are read directly.
      List<String> retconslist = new List<String>();

      string retcons = "";
  

      UIApplication MyApplication = MyVars1.singleton.UIAPP;

      string retconsapp = "";
      bool allsame = true;

      Element elem = doc.GetElement(id);
      ElementId spaceid = null;
      ConnectorSetIterator csi = null;
      Connector moreconRight = null;
      Connector moreconLeft = null;
      Connector moreconBranch = null;
      Connector conleft = null;
      Connector conright = null;
      string capsize1 = "";
      string capsize2 = "";
      string capsize3 = "";
      string capsize = "";
      Element elemconright = null;
      Element elemconleft = null;
      if (Typ == "Family")
      {
        FamilyInstance fi = doc.GetElement(id) as FamilyInstance;
        XYZ facevec = fi.FacingOrientation;
        XYZ facingvec = fi.HandOrientation;

        Location fiLoc = fi.Location;
        XYZ fiCent = (fiLoc as LocationPoint).Point;
        double fiZ = fiCent.Z;
        // -999.98 marks a connector height that was not found. Only Branchz is tested for it,
        // which gives a message and a provisional Up.
        double Branchz = -999.98;
        double Rightz = -999.98;
        double Leftz = -999.98;

        XYZ Branchp = null;
        XYZ Rightp = null;
        XYZ Leftp = null;

        csi = fi.MEPModel.ConnectorManager.Connectors.ForwardIterator();

        List<double> zs = new List<double>();

        while (csi.MoveNext())
        {
          Connector con = csi.Current as Connector;
          XYZ conP = con.Origin;
          string conText = con.Description.ToUpper();
          if (conText == "BRANCH")
          {
            Branchz = conP.Z;
            Branchp = conP;
            moreconBranch = con;
          }
          if (conText == "RIGHT")
          {
            Rightz = conP.Z;
            Rightp = conP;
            moreconRight = con;
          }
          if (conText == "LEFT")
          {
            Leftz = conP.Z;
            Leftp = conP;
            moreconLeft = con;
          }


          double cZ = conP.Z;
          zs.Add(cZ);

        }
        if (moreconRight.IsConnected == true)
        {
          // For each connected end, a joined connector counts when it belongs to another element,
          // is of Curve, End or Logical type and is owned by a Duct. Its contribution is the third
          // underscore-separated part of the duct's name, used as the range code, so the name must
          // have at least three parts. When several connectors qualify, the last one is kept.
          ConnectorSet mrc = moreconRight.AllRefs;

          ConnectorSetIterator iterator = mrc.ForwardIterator();
          while (iterator.MoveNext())
          {
            Connector connectedTo = iterator.Current as Connector;

            if (null != connectedTo)
            {
              if (connectedTo.Owner.UniqueId != moreconRight.Owner.UniqueId)
              {
                if (connectedTo.ConnectorType == ConnectorType.Curve || connectedTo.ConnectorType == ConnectorType.End || connectedTo.ConnectorType == ConnectorType.Logical)
                {
                  if (connectedTo.Owner is Duct)
                  {
                    capsize1 = connectedTo.Owner.Name.Split(new char[] { '_' })[2];
                  }
                }
              }
            }
          }
        }

        if (moreconLeft.IsConnected == true)
        {
          ConnectorSet mrc = moreconLeft.AllRefs;

          ConnectorSetIterator iterator = mrc.ForwardIterator();
          while (iterator.MoveNext())
          {
            Connector connectedTo = iterator.Current as Connector;

            if (null != connectedTo)
            {
              if (connectedTo.Owner.UniqueId != moreconLeft.Owner.UniqueId)
              {
                if (connectedTo.ConnectorType == ConnectorType.Curve || connectedTo.ConnectorType == ConnectorType.End || connectedTo.ConnectorType == ConnectorType.Logical)
                {
                  if (connectedTo.Owner is Duct)
                  {
                    capsize2 = connectedTo.Owner.Name.Split(new char[] { '_' })[2];
                  }
                }
              }
            }
          }
        }

        if (moreconBranch.IsConnected == true)
        {
          ConnectorSet mrc = moreconBranch.AllRefs;

          ConnectorSetIterator iterator = mrc.ForwardIterator();
          while (iterator.MoveNext())
          {
            Connector connectedTo = iterator.Current as Connector;

            if (null != connectedTo)
            {
              if (connectedTo.Owner.UniqueId != moreconBranch.Owner.UniqueId)
              {
                if (connectedTo.ConnectorType == ConnectorType.Curve || connectedTo.ConnectorType == ConnectorType.End || connectedTo.ConnectorType == ConnectorType.Logical)
                {
                  if (connectedTo.Owner is Duct)
                  {
                    capsize3 = connectedTo.Owner.Name.Split(new char[] { '_' })[2];
                  }
                }
              }
            }
          }
        }
        // Missing range codes are filled in from the others. capsize1 takes left then branch,
        // capsize2 takes the already-filled right then branch, and capsize3 takes right then left.
        // A lone branch duct of MTD3 makes all three MTD3. With no duct at all, capsize stays
        // empty, and StuffitLayouts then leaves the tee alone.
        if (capsize1 == "")
        {
          if (capsize2 != "")
          {
            capsize1 = capsize2;
          }
          else if (capsize3 != "")
          {
            capsize1 = capsize3;
          }
        }
        if (capsize2 == "")
        {
          if (capsize1 != "")
          {
            capsize2 = capsize1;
          }
          else if (capsize3 != "")
          {
            capsize2 = capsize3;
          }
        }
        if (capsize3 == "")
        {
          if (capsize1 != "")
          {
            capsize3 = capsize1;
          }
          else if (capsize2 != "")
          {
            capsize3 = capsize2;
          }
        }
        if (capsize1 != "" && capsize2 != "" && capsize3 != "")
        {
          capsize = capsize1 + "-" + capsize2 + "-" + capsize3;
        }

        if (Branchz == -999.98)
        {
          MessageBox.Show("Layout Branch has no defined branch description");
          retcons = "Up";
        }


        // The direction rules apply in order. Everything level with the location, or the branch
        // above with both runs level, gives Up. The branch below with both runs level gives Down.
        // If either run is below the location, the horizontal direction from the location to the
        // branch connector decides. sameDbl applies 1e-9, while the above and below tests compare
        // Roundit values.
        if (sameDbl(Branchz, fiZ) == true && sameDbl(Leftz, fiZ) == true && sameDbl(Rightz, fiZ) == true)
        {
          // All the same - any rotation allowed.
          retcons = "Up";
        }
        else if (ExtApp.Roundit(Branchz) > ExtApp.Roundit(fiZ) && sameDbl(Leftz, fiZ) == true && sameDbl(Rightz, fiZ) == true)
        {
          // all are the same - any rotation allowed.
          retcons = "Up";

        }
        else if (ExtApp.Roundit(Branchz) < ExtApp.Roundit(fiZ) && sameDbl(Leftz, fiZ) == true && sameDbl(Rightz, fiZ) == true)
        {
          // all are the same - any rotation allowed.
          retcons = "Down";


        }
        else if (ExtApp.Roundit(Leftz) < ExtApp.Roundit(fiZ) || ExtApp.Roundit(Rightz) < ExtApp.Roundit(fiZ))
        {
          // special case
          Line dirN = Line.CreateBound(fiCent, Branchp);
          // In both arms of the facevec.X test, the final result is Up when the branch direction's
          // rounded X is positive and Down otherwise. Here facevec holds FacingOrientation and
          // facingvec holds HandOrientation.
          XYZ branchdir = dirN.Direction;

          if (ExtApp.Roundit(facevec.X) < 0)
          {


            if (ExtApp.Roundit(branchdir.X) > 0)
            {
              retcons = "Up";
            }
            else
            {
              // in most cases this is down, but when it started as left this has reversed so we redo it as up !
              if (ExtApp.Roundit(facingvec.Z) == -1)
              {
                if (moreconLeft.IsConnected == true)
                {
                  ConnectorSet mrc = moreconLeft.AllRefs;

                  ConnectorSetIterator iterator = mrc.ForwardIterator();
                  while (iterator.MoveNext())
                  {
                    Connector connectedTo = iterator.Current as Connector;

                    if (null != connectedTo)
                    {
                      if (connectedTo.Owner.UniqueId != moreconLeft.Owner.UniqueId)
                      {
                        if (connectedTo.ConnectorType == ConnectorType.Curve || connectedTo.ConnectorType == ConnectorType.End || connectedTo.ConnectorType == ConnectorType.Logical)
                        {
                          if (connectedTo.Owner is Duct)
                          {
                            elemconleft = connectedTo.Owner;
                            conleft = connectedTo;
                          }

                        }
                      }
                    }
                  }
                }
                if (moreconRight.IsConnected == true)
                {
                  ConnectorSet mrc = moreconRight.AllRefs;

                  ConnectorSetIterator iterator = mrc.ForwardIterator();
                  while (iterator.MoveNext())
                  {
                    Connector connectedTo = iterator.Current as Connector;

                    if (null != connectedTo)
                    {
                      if (connectedTo.Owner.UniqueId != moreconRight.Owner.UniqueId)
                      {
                        if (connectedTo.ConnectorType == ConnectorType.Curve || connectedTo.ConnectorType == ConnectorType.End || connectedTo.ConnectorType == ConnectorType.Logical)
                        {
                          if (connectedTo.Owner is Duct)
                          {
                            elemconright = connectedTo.Owner;
                            conright = connectedTo;
                          }

                        }
                      }
                    }
                  }
                }
              }
              retcons = "Left";
              retcons = "Down";
            }
          }
          else // ie (facevec.X > 0)
          {

            if (ExtApp.Roundit(branchdir.X) > 0)
            {
              retcons = "Right";
              retcons = "Up";
            }
            else
            {
              // in most cases this is down, but when it started as left this has reversed so we redo it as up !
              if (ExtApp.Roundit(facingvec.Z) == -1)
              {

                if (moreconLeft.IsConnected == true)
                {
                  ConnectorSet mrc = moreconLeft.AllRefs;

                  ConnectorSetIterator iterator = mrc.ForwardIterator();
                  while (iterator.MoveNext())
                  {
                    Connector connectedTo = iterator.Current as Connector;

                    if (null != connectedTo)
                    {
                      if (connectedTo.Owner.UniqueId != moreconLeft.Owner.UniqueId)
                      {
                        if (connectedTo.ConnectorType == ConnectorType.Curve || connectedTo.ConnectorType == ConnectorType.End || connectedTo.ConnectorType == ConnectorType.Logical)
                        {
                          if (connectedTo.Owner is Duct)
                          {
                            elemconleft = connectedTo.Owner;
                            conleft = connectedTo;
                          }

                        }
                      }
                    }
                  }
                }
                if (moreconRight.IsConnected == true)
                {
                  ConnectorSet mrc = moreconRight.AllRefs;

                  ConnectorSetIterator iterator = mrc.ForwardIterator();
                  while (iterator.MoveNext())
                  {
                    Connector connectedTo = iterator.Current as Connector;

                    if (null != connectedTo)
                    {
                      if (connectedTo.Owner.UniqueId != moreconRight.Owner.UniqueId)
                      {
                        if (connectedTo.ConnectorType == ConnectorType.Curve || connectedTo.ConnectorType == ConnectorType.End || connectedTo.ConnectorType == ConnectorType.Logical)
                        {
                          if (connectedTo.Owner is Duct)
                          {
                            elemconright = connectedTo.Owner;
                            conright = connectedTo;
                          }

                        }
                      }
                    }
                  }
                }
              }
              retcons = "Left";
              retcons = "Down";
            }

          }
        }
        // Any case not covered above, such as runs above the location, ends as Up.
        if (retcons == "")
        {
          retcons = "Up";
        }
        FamilyInstance fct = doc.GetElement(id) as FamilyInstance;

        Space curSpace = null;
        Space originspace = null;
        Space backdatSpace = null;
        ICollection<ElementId> originIDS = fct.GetSubComponentIds();
        Location flocation = fct.Location;
        XYZ fLoc = (flocation as LocationPoint).Point;
        curSpace = GetSpaceOfPoint(doc, fLoc); // of fitting
        csi = fi.MEPModel.ConnectorManager.Connectors.ForwardIterator();

        if (originIDS.Count < 1)
        {
          ExtApp.ErrorMsg("No Origins can exist in family instance.");
        }
        else
        {
          foreach (ElementId curO in originIDS)
          {
            Element elemo = doc.GetElement(curO);
            if (elemo.Name.ToUpper() == "JALVIZO_DATUM_BACK")
            {
              Location elemOLoc = elemo.Location;
              XYZ elemOPos = (elemOLoc as LocationPoint).Point;
              backdatSpace = GetSpaceOfPoint(doc, elemOPos); // back
            }
            if (elemo.Name.ToUpper() == "JALVIZO_DATUM")
            {
              Location elemOLoc = elemo.Location;
              XYZ elemOPos = (elemOLoc as LocationPoint).Point;
              originspace = GetSpaceOfPoint(doc, elemOPos); // connector in space
            }
          }
        }
        // The side follows the same table as getconsMulti: NoFlip when the fitting's location lies
        // in a space and the JALVIZO_DATUM sub-component does not, and Flip otherwise. A fitting
        // with no sub-components also gets an error message, and its side then depends only on the
        // space of its location.
        if (curSpace != null && originspace != null && backdatSpace != null)
        {
          retconsapp = "Flip";
        }
        else if (curSpace != null && originspace != null && backdatSpace == null) // none behind
        {
          retconsapp = "Flip";
        }
        else if (curSpace != null && originspace == null && backdatSpace == null) // none behind
        {
          retconsapp = "NoFlip";
        }
        else if (curSpace == null && originspace == null && backdatSpace == null) //none anywhere
        {
          retconsapp = "Flip";
        }
        else if (curSpace != null && originspace == null && backdatSpace != null) // none both front diag
        {
          retconsapp = "NoFlip";
        }
        else // none both front diag
        {
          retconsapp = "Flip";
        }
      }

      // Callers read this list by position: 0 is the direction, 1 the side and 2 the range codes.
      retconslist.Add(retcons);
      retconslist.Add(retconsapp);
      retconslist.Add(capsize);
      return retconslist;
    }

    /// <summary>
    /// Transform points on x y z
    /// </summary>
    /// <param name="point"></param>
    /// <param name="transform"></param>
    /// <returns></returns>
    public static XYZ TransformPoint(XYZ point, Autodesk.Revit.DB.Transform transform)
    {
      double px = point.X;
      double py = point.Y;
      double pz = point.Z;
      XYZ bx = transform.BasisX;
      XYZ by = transform.BasisY;
      XYZ bz = transform.BasisZ;
      XYZ origin = transform.Origin;
      // Applies the transform by hand: the point's coordinates weight the three basis vectors, and
      // the origin is added. This is the same result as Transform.OfPoint. With an identity basis
      // and origin (1,0,0), the point (2,3,4) maps to (3,3,4).
      double x = (px * bx.X) + (py * by.X) + (pz * bz.X) + origin.X;
      double y = (px * bx.Y) + (py * by.Y) + (pz * bz.Y) + origin.Y;
      double z = (px * bx.Z) + (py * by.Z) + (pz * bz.Z) + origin.Z;
      return new XYZ(x, y, z);
    }

    /// <summary>
    /// get the rotation matrix of transforms between the two vectors
    /// </summary>
    /// <param name="source"></param>
    /// <param name="destination"></param>
    /// <param name="rotaxis"></param>
    /// <param name="angle"></param>
    /// <returns></returns>
    public static bool GetRotationMatrix(Vector3 source, Vector3 destination,
                      out Vector3 rotaxis, out double angle)
    {
      // The axis is the cross product of source and destination. When that equals Vector3.Zero,
      // angle stays 0 and the axis is not normalised. Otherwise the axis is normalised, and the
      // angle in radians is Math.Acos of the dot product. That equals the angle between the
      // vectors only for unit-length inputs, and a value outside -1..1 gives NaN. Two
      // perpendicular unit vectors give π/2. The method returns true in every case.
      rotaxis = Vector3.CrossProduct(source, destination);
      angle = 0;
    

        if (rotaxis != Vector3.Zero)
      {
      
         rotaxis.Normalize();

        double cosangle = source.DotProduct(destination);

        angle = Math.Acos(cosangle);
      }
      return true;
    }

    /// <summary>
    /// Static, so it is shared by all callers. The only assignment to it in this class is the true
    /// set in stuffitfittingAdd.
    /// </summary>
    static public bool Incmd = false;
  }
}
