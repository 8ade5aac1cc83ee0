using System;

using Android.Graphics;
using Android.OS;

namespace LorleTec.Core
{
  /// <summary>
  /// Text render
  /// </summary>
  class TextRect
  {
    /// <summary>
    /// Parametri di stampa
    /// </summary>
    Android.Graphics.Paint.FontMetricsInt metrics;
    /// <summary>
    /// Paint
    /// </summary>
    Android.Graphics.Paint paint;
    /// <summary>
    /// Contatore linee
    /// </summary>
    int lines;
    /// <summary>
    ///  Altezza del testo
    /// </summary>
    int textHeight; // restituito da Prepare()
    /// <summary>
    /// Testo candidato crea 
    /// </summary>
    string text; // passato in Prepare()
    /// <summary>
    /// Se true il testo è troppo grande per essere contenuto
    /// </summary>
    bool wasCut;

    /// <summary>
    /// Inzializzazzione da Android
    /// </summary>
    public TextRect(Paint paint)
    {
      metrics = paint.GetFontMetricsInt();
      this.paint = paint;
    }

    /// <summary>
    /// Prepare disegno
    /// </summary>
    /// <param name="text">Testo da correggere</param>
    /// <param name="maxWidth">Max larghezza testo</param>
    /// <param name="maxHeight">Max altezza testo</param>
    public int Prepare(string text, int maxWidth, int maxHeight)
    {
      lines = 0;
      textHeight = 0;
      this.text = text;
      wasCut = false;

      // prova a stampare 'i' per trovare la larghezza media dei caretteri
      paint.GetTextBounds("i", 0, 1, bounds);
      // The width of "i" is the estimate: a 300-unit box with an "i" 5 units wide gives a first
      // guess of 60 characters per line. A zero width would throw a divide by zero.
      int avWidth = maxWidth / bounds.Width();

      int textLength = text.Length;
      if (textLength > 0)
      {
        // Ascent is negative, so ascent -20 and descent 5 give a line height of 25.
        int lineHeight = -metrics.Ascent + metrics.Descent;
        int index = 0;
        int end = avWidth > textLength ? textLength : avWidth; // guess approx
        bool nextLine = true;
        while (nextLine)
        {
          nextLine = false;
          while ((index < textLength) && IsBlank(text[index]))
          {
            index++; // skip initial spaces
          }
          // The loop goes on only while end keeps shrinking, so each pass must cut the guess or
          // stop.
          int lastEnd = end + 1;
          while ((end < lastEnd) && (end > index))
          {
            lastEnd = end; // USED TO SPEED
            int at = text.IndexOf("\n", index);
            paint.GetTextBounds(text, index, end, bounds);
            // A newline before end forces a break there even if the text would fit.
            if (((at >= index) && (at < end)) // fix for newlines
              || ((bounds.Width() > maxWidth)))
            {
              end--;
              if ((at < index) || (at > end))
              {
                int space = text.LastIndexOf(" ", end);
                int dash = text.LastIndexOf("-", end);
                // The break goes at the later of the last space or dash after the line start; with
                // neither, end just loses one character at a time.
                if ((space > index) && ((dash < index) || (space > dash)))
                {
                  at = space;
                }
                else if (dash > index)
                {
                  at = dash;
                }
              }
              if ((at >= index) && (at <= end))
              {
                switch (text[end])
                {
                  case '\n':
                  case ' ':
                    break;
                  default:
                    // Moving one place past a dash keeps it on this line; a space or newline is
                    // left at the end and removed by hold below.
                    at++;
                    break;
                }
                end = at;
              }
            }
          }

          if (index < end)
          {
            int hold = 0;
            // The last line keeps its final character; a trailing space or newline on earlier
            // lines is not drawn.
            if (end < textLength)
            {
              char ch3 = (text[end - 1]);
              if ((ch3 == '\n') || (ch3 == ' '))
              {
                hold = 1;
              }
            }
            // A line that would not fit in maxHeight ends the layout and marks the text as cut.
            if ((textHeight + lineHeight) > maxHeight)
            {
              wasCut = true;
            }
            else
            {
              starts[lines] = index;
              stops[lines] = end - hold;
              lines++;
              // The start and stop arrays hold at most MAX_LINES entries, so layout stops there.
              if (lines >= MAX_LINES)
              {
                wasCut = true;
              }
              else
              {
                if (textHeight > 0)
                {
                  textHeight += metrics.Leading;
                }

                textHeight += lineHeight;
                if (end < textLength)
                {
                  index = end;
                  // The next line starts from the whole remaining text and shrinks, which costs
                  // more measurements.
                  end = textLength; // guess some are 1 character too long !?!
                  nextLine = true;
                }
              }
            }
          }
        }
      }
      return textHeight;
    }

    /// <summary>
    /// Carattere da saltare a inizio riga
    /// </summary>
    /// <param name="ch">Carattere</param>
    static bool IsBlank(char ch)
    {
      return (ch == '\n') || (ch == '\r') || (ch == '\t') || (ch == ' ');
    }

    /// <summary>
    /// Draw testo
    /// </summary>
    /// <param name="canvas"></param>
    /// <param name="left">Spostamento a sinistra</param>
    /// <param name="top">Spostamento in alto</param>
    public void Draw(Canvas canvas, int left, int top)
    {
      // others: STRIKE_THRU_TEXT_FLAG, UNDERLINE_TEXT_FLAG
      if (textHeight == 0)
      {
        return;
      }
      int up = -metrics.Ascent;
      int down = metrics.Descent + metrics.Leading;
      int tot = top;
      // lines now holds the last index, so the loop includes it.
      lines--;

      for (int i = 0; i <= lines; i++)
      {
        tot += up;
        string txt;
        // Only the last line of cut text gets "...", and only when it has more than 3 characters.
        if (wasCut && (i == lines) && ((stops[i] - starts[i]) > 3))
        {
          // mark cut by ...
          txt = text.Substring(starts[i], stops[i] - starts[i] - 3) + "...";
        }
        else
        {
          txt = text.Substring(starts[i], stops[i] - starts[i]);
        }

        canvas.DrawText(txt, left, tot, paint);
        tot += down;
      }
    }

    /// <summary>
    /// Testo era troppo lungo   
    /// </summary>
    /// <returns></returns>
    public bool WasCut()
    {
      return wasCut;
    }

    static int MAX_LINES = 256;
    int[] starts = new int[MAX_LINES];
    int[] stops = new int[MAX_LINES];
    Android.Graphics.Rect bounds = new Android.Graphics.Rect();
  }
}
