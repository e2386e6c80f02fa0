using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
namespace BridgeApp.Transformations
{
    public class ColorFadeTransformation : IDisposable
    {
        /// <summary>
        /// The image to be transformed.
        /// </summary>
        private SvgCachedImage _image;

        /// <summary>
        /// Start color of the fade.
        /// </summary>
        private string _from;
        /// <summary>
        /// Goal color of the fade.
        /// </summary>
        private string _to;

        /// <summary>
        /// The time it takes to fade from one color to another
        /// </summary>
        private long _duration = 5 * 1000 * 1000;

        /// <summary>
        /// If the Fade transformation has been started.
        /// </summary>
        private bool _started = false;

        /// <summary>
        /// If the Fade is finished.
        /// </summary>
        private bool _finished = false;

        /// <summary>
        /// If the image should highlighted
        /// </summary>
        private bool _highlight = false;
        
        /// <summary>
        /// Task for the colorfading to color.
        /// </summary>
        private Task _toClr;

        /// <summary>
        /// Task for the colorfading from color.
        /// </summary>
        private Task _fromClr;

        /// <summary>
        /// Time the animation started. 
        /// </summary>
        private long _startTime = 0;

        /// <summary>
        /// Count of repeats for the Highlight Animation.
        /// </summary>
        private int _highlightCount = 0;
        
        /// <summary>
        /// Initializing Colorfade transformation.
        /// </summary>
        /// <param name="image">The Image to be transformed.</param>
        /// <param name="from">Start color.</param>
        /// <param name="to">Goal color.</param>
        public ColorFadeTransformation(SvgCachedImage image, string from, string to, bool highlight = false)
        {
            _image = image;
            _from = from;
            _to = to;
            _highlight = highlight;

            _image.Finish += Finished;
        }

        /// <summary>
        /// Runs after the Cached Image has loaded a new image.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Event Args for the Fnish Event.</param>
        async void Finished(object sender, CachedImageEvents.FinishEventArgs e)
        {
            if (!_finished && _started && !_highlight)
            {
                _toClr = new Task(() => { TransformToFrom(); });
                _toClr.Start();
            }
            else if (_highlight)
            {
                if (_highlightCount > 0)
                {
                    var wait = _duration - (DateTime.Now.Ticks - _startTime);
                    if (wait > 0)
                    {
                        await Task.Delay(TimeSpan.FromTicks(wait));
                    }
                    _startTime = DateTime.Now.Ticks;

                    if (!_finished && _started)
                    {
                        _toClr = new Task(() => { TransformToFrom(); });
                        _toClr.Start();
                    }
                    else
                    {
                        _fromClr = new Task(() => { TransformFromTo(); });
                        _fromClr.Start();
                    }
                    _highlightCount--;
                }
                else if (!_finished)
                {
                    _toClr = new Task(() => { TransformToFrom(); });
                    _toClr.Start();
                }
                else
                {
                    Dispose();
                }
            }
            else
            {
                Dispose();
            }
        }

        /// <summary>
        /// Start the Color Fade.
        /// </summary>
        public void Start()
        {
            if (_highlight)
            {
                _startTime = DateTime.Now.Ticks;
                _highlightCount = 20;
            }
            _fromClr = new Task(() => { TransformFromTo(); });
            _fromClr.Start();
        }

        /// <summary>
        /// Change the color.
        /// </summary>
        private void TransformFromTo()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(_from, _to);
            _image.ReplaceStringMap.Clear();
            _image.ReplaceStringMap = dic;
            _finished = false;
            _started = true;
            _image.ReloadImage();
        }

        /// <summary>
        /// Change color back.
        /// </summary>
        private void TransformToFrom()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(_to, _from);
            _image.ReplaceStringMap.Clear();
            _image.ReplaceStringMap = dic;
            _finished = true;
            _image.ReloadImage();
        }

        /// <summary>
        /// Dispose the TransformationClass.
        /// </summary>
        public void Dispose()
        {
            _image = null;
            _toClr = null;
            _fromClr = null;
        }
    }
}
