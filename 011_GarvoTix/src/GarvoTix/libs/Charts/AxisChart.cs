/*
 * Lays out axes, grid lines and labels in normalized 0..1 coordinates, on top of the line list
 * inherited from MixedLineChart. After setMinMax, Refresh derives where value 0 sits and a step
 * between labelled values. It appends the two axis lines and a horizontal grid line per step, and
 * rebuilds the texts group with value labels, x labels and the y title. The inherited toJSONString
 * emits the lines, and toJSONText emits the texts. Refresh clears texts but not lines, so calling
 * it again without Clear adds a second set of lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GarvoTix.libs.Charts
{
    public class AxisChart : MixedLineChart
    {
        public string yText = "";
        public string xText = "";
        public double _step = 0.2;
        public bool _longLines=true;
        public double _zero = 0.5;
        public double _base = 0;
        public double _XOffset = (-0.02);
        public double _stepValue = 1000;
        public string _colorText = "FFFFFF";
        public string _alphaText = "FF";
        public double _textSize = 15;
        public double _titleTextSize = 17;
        public string _colorGrid = "FFFFFF";
        public string _alphaGrid = "FF";
        public string _colorAxis = "FFFFFF";
        public string _alphaAxis = "FF";
        public string _valueFormat = "{N2}";

        public List<string> Xlabels = new List<string>();
        public TextGroup texts = new TextGroup();

        public AxisChart()
        {
        }

        /// <summary>
        /// Empties the x labels and the lines; the texts are rebuilt by the next Refresh.
        /// </summary>
        public override void Clear()
        {
            Xlabels.Clear();
            lines.Clear();
        }

        /// <summary>
        /// Expects an 8-character RRGGBBAA string, for example "00FF0080" gives color "00FF00" and
        /// alpha "80". A shorter string throws ArgumentOutOfRangeException. The grid and axis
        /// setters below work the same way.
        /// </summary>
        public void setTextRGBAColor(string rgba = "FF0000FF")
        {
            _colorText = rgba.Substring(0, 6);
            _alphaText = rgba.Substring(6, 2);
        }

        public void setGridRGBAColor(string rgba = "FF0000FF")
        {
            _colorGrid = rgba.Substring(0, 6);
            _alphaGrid = rgba.Substring(6, 2);
        }

        public void setAxisRGBAColor(string rgba = "FF0000FF")
        {
            _colorAxis = rgba.Substring(0, 6);
            _alphaAxis = rgba.Substring(6, 2);
        }


        public void AddXText(string label)
        {
            Xlabels.Add(label);
        }

        ///metodo pubblico di controllo
        public void Refresh()
        {
            //cancella il contenuto
            texts.Clear();

            //prima sistemo gli assi
            _zero = (1/(_max-_min)*Math.Abs(_min));

            //asse delle y
            this.AddLine(_XOffset, _base, _XOffset, 1, _colorAxis + _alphaAxis);
            //asse delle x
            this.AddLine(_XOffset,0, 1, 0, _colorAxis + _alphaAxis);

           
            // _zero is the position of value 0 on the axis, |min| / (max - min). For min -10 and
            // max 30 it is 0.25. If max equals min, the division yields Infinity or NaN.
            int stepValueCounter = 0;
            //determino il numero di decimali in base al massimo
            _stepValue = (_max - _min);
            // The checks run in sequence, so the smallest matching threshold wins. A max of 2
            // gives 1 decimal, 0.3 gives 2, 0.05 gives 3, and 3 or more gives 0.
            int decimals = 0;
            if (_max < 3.0 ){
                decimals = 1;
            }
            if (_max < 0.5)
            {
                decimals = 2;
            }
            if (_max < 0.1)
            {
                decimals = 3;
            }
            double stepOnAxis = 1.0;

            // When _max > 1, the step starts as the whole range and is divided by 5 when max < 2.5
            // × range. stepOnAxis is the step's share of the axis. For min 0 and max 100, the step
            // is 20 and stepOnAxis is 0.2. When _max ≤ 1, stepOnAxis stays 1.0, so each loop below
            // runs at most once from _zero.
            if (_max > 1)
            {
                if (_max < (_stepValue * 2.5))
                {
                    _stepValue = _stepValue / 5;
                }
                stepOnAxis = (1 / ((_max - _min) / (_stepValue)));
            }
            else {
                if (_max < 1)
                    _stepValue = 0.2;
            }
            string txt1   ="";
            string lastTxt = "";

            //punti positivi dell'asse y
            for (double i= _zero; i<1; i+= stepOnAxis)
            {
                // No grid line at position 0, where the x axis is drawn. Labels come from the
                // counter, not from _min, so the label at _zero always reads 0. "N" formatting
                // also adds the culture's group separators.
                if (i!=0)
                this.AddLine(this._XOffset, i, 1, i, this._colorGrid + this._alphaGrid);
                txt1 = (_stepValue * stepValueCounter).ToString("N" + decimals.ToString());
                texts.Add(new Text(-0.05, i, txt1, 0, textAnchor.MiddleRight, textStyle.Normal, this._textSize, this._colorText + this._alphaText));
                lastTxt = txt1;
                stepValueCounter++;
            }

            //punti negativi dell'asse y
            int neg_stepValueCounter = 0;
            // Walks down from _zero again, so _zero gets a second grid line and a second "0"
            // label. For min -10 and max 30, the step is 8 and stepOnAxis is 0.2. The upward pass
            // labels 0.25, 0.45, 0.65 and 0.85 as 0, 8, 16 and 24. This pass adds 0 at 0.25 and -8
            // at 0.05.
            for (double ii = _zero; ii > 0; ii -= stepOnAxis)
            {
                if (ii != 0)
                    this.AddLine(this._XOffset, ii, 1, ii, this._colorGrid + this._alphaGrid);
                txt1 = (_stepValue * neg_stepValueCounter).ToString("N" + decimals.ToString());
                texts.Add(new Text(-0.05, ii, txt1, 0, textAnchor.MiddleRight, textStyle.Normal, this._textSize, this._colorText + this._alphaText));
                neg_stepValueCounter--;
            }

            //Aggiunge i testi dell'asse x
            int ixx = 0;
            double xToffset = (-0.02);
            double xT = 0;
            double yT = -0.01;
            foreach(string label in Xlabels)
            {
               // Centres label k in the k-th of n equal slots, shifted left by 0.02. With 4
               // labels, the second one sits at -0.02 + 0.25 + 0.125 = 0.355.
               xT= (xToffset+ (ixx++ *(1.0 / Xlabels.Count) + (1.0 / Xlabels.Count) / 2.0));
                texts.Add(new Text(xT, yT, label, 0, textAnchor.UpperCenter, textStyle.Normal, this._textSize, this._colorText + this._alphaText));
            }
            // The y title sits above the plot area, left-anchored at x 0.
            texts.Add(new Text(0, 1.05, yText, 0, textAnchor.MiddleLeft, textStyle.Normal, this._titleTextSize, this._colorText + this._alphaText));
        }

        /// <summary>
        /// Returns whatever Refresh last put in texts, so Refresh must run before serialization for
        /// the labels to match the current range.
        /// </summary>
        public override string toJSONText()
        {
            CultureInfo ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            
            return texts.toJSONText();
        }
        
    }
}
