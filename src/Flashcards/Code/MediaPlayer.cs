/*
 * Wraps a video source in a ContentControl and picks the child control once, in the constructor. A
 * file name gets a VideoPlayer.Page that opens a data-file stream on its own Loaded event and adds
 * that stream to the static OpenStreams list. When this control's Loaded event fires, any stream
 * already held is taken off that list and disposed. A URI gets either a thumbnail placeholder for
 * a recognised video host, a fixed-size page, or an error box with null Content. A static helper
 * builds embedded player HTML from the same v= query value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZendeTia
  {
  public class MediaPlayer : ContentControl
    {
    /// <summary>
    /// Holds the constructor argument as passed, either a string file name or a Uri, and is exposed
    /// unchanged by Source.
    /// </summary>
    private object _source;
    /// <summary>
    /// Set only by the file-name player's Loaded handler, and cleared again after it is disposed.
    /// </summary>
    private Stream _stream;

    /// <summary>
    /// Private, so every instance comes through one of the public constructors and always has the
    /// Loaded cleanup attached.
    /// </summary>
    private MediaPlayer()
      {
      Loaded += MediaPlayer_Loaded;
      }

    public MediaPlayer(string fileName) : this()
      {
      _source = fileName;
      // Content may be null here if the URI is rejected, because GetVideoService shows a message
      // box instead of throwing.
      Content = GetVideoService(fileName);
      }

    public MediaPlayer(Uri uri) : this()
      {
      _source = uri;
      Content = GetVideoService(uri);
      }

    /// <summary>
    /// A stream is disposed here only if it was opened before this event fires; otherwise _stream
    /// is null and nothing happens.
    /// </summary>
    private void MediaPlayer_Loaded(object sender, RoutedEventArgs e)
      {
      if (_stream != null)
        {
        // Removing before disposing keeps the shared list from holding a disposed stream.
        OpenStreams.Remove(_stream);
        _stream.Dispose();
        _stream = null;
        }
      }

    public object Source
      {
      get { return _source; }
      }

    private static bool GetVideoServiceUri(Uri uri, out Uri result)
      {
      if (uri.Host.Contains("youtube.com"))
        {
        Regex r = new Regex(@"v=([^&]*)", RegexOptions.IgnoreCase);
        MatchCollection ms = r.Matches(uri.ToString());

        if (ms.Count <= 0) {
            result = null;
            return false;
        }

        if (ms[0].Groups.Count >= 1)
          {
          string videoId = ms[0].Groups[1].Value;
          result = new Uri(string.Format("http://img.youtube.com/vi/{0}/0.jpg", Uri.EscapeDataString(videoId)), UriKind.RelativeOrAbsolute);
          return true;
          }
        }
      else if (uri.Host.Contains("video.google.com"))
        {
        // Same capture approach, keyed on docid, so "...?docid=123&hl=en" yields "123".
        Regex r = new Regex(@"docid=([^&]*)", RegexOptions.IgnoreCase);
        MatchCollection ms = r.Matches(uri.ToString());

        if (ms.Count <= 0) {
            result = null;
            return false;
        }

        if (ms[0].Groups.Count >= 1)
          {
          string videoId = ms[0].Groups[1].Value;
          // Unlike the other branch, the id is inserted without escaping.
          result = new Uri(string.Format("http://video.google.com/googleplayer.swf?docid={0}&hl=en&fs=true", videoId), UriKind.RelativeOrAbsolute);
          return true;
          }
        }
      // Reached for any other host, and also if a branch above matched without returning.
      result = null;
      return false;
      }

    /// <summary>
    /// On success, html holds a full page with the escaped id put into each {0} slot; on failure it
    /// is an empty string.
    /// </summary>
    public static bool GetVideoServicesPlayerHTML(Uri uri, out string html)
      {
      if (uri.Host.Contains("youtube.com"))
        {
        Regex r = new Regex(@"v=([^&]*)", RegexOptions.IgnoreCase);
        MatchCollection ms = r.Matches(uri.ToString());

        if (ms.Count <= 0) {
            html = string.Empty;
            return false;
        }

        if (ms[0].Groups.Count > 0)
          {
          // Escaped before formatting, so the same value appears in the comment header, the embed
          // src and the movie param.
          string videoId = Uri.EscapeDataString(ms[0].Groups[1].Value);

          // Literal JavaScript braces are doubled because string.Format treats single braces as
          // placeholders.
          html = string.Format(
            "<!-- saved from url=(0075)http://www.youtube.com/embed/{0} -->" +
              "<html>" +
              "<head>" +
              "<script>" +
              "function getPlayer() {{" + 
              "var player = document.getElementById('player');" +
              "if (player == null) {{ alert('no player'); }};" +
              "if (player.playVideo == null) {{ alert('no playVideo member'); }};" +
              "return player;}};" +
"function playVideo() {{ getPlayer().playVideo();" +
              "player.FullScreenButton = true;" +
              "return false;}};" +
"function pauseVideo() {{ getPlayer().pauseVideo(); return false;}};" +
"function seekTo(seconds) {{ getPlayer().seekTo(seconds); return false;}};" +
"function mute() {{ getPlayer().mute(); return false;}};" +
"function unMute() {{ getPlayer().unMute(); return false;}};" +
              "</script>" +
              "<script>" +
              "function playVid() {{ " +
              "var player = document.getElementById('player'); if (player == null) {{ alert('no player'); }}; player.playVideo();}}; " +
              "function pauseVid() {{ window.external.Source.GetPlayer().pauseVideo();}}; " +
              "function stopVideo() {{ window.external.Source.GetPlayer().stopVideo();}};" +
              "</script>" +

              "</head>" +
              "<body style='margin: 0px; padding: 0px'>" +
              "<!-- START Twitter/Blogger Wordpress youtube id='dXlFGUfgSY0' width='416' height='351' allowscriptaccess='always' fullscreen='true' background='000000' border='0' fgColor='FFFFFF' bgColor='000000' logoUrl='media/logo.gif' logoLink='' st_onComplete='' ccanon='false' charsreported='None' genre_topicid='None' genre_topicname='None' cp='' s='' states='' colorBorder='' colorHeadline='' colorBody='' colorAttribution='' colorLink='' sidebarFeed='' genre_topicdescription='' accountLinkType='' srcPage='' gpi='' pid='' ats='1246345534644' wsite_lightwindow='' clipsSet='false' saved_id='' titleTemplate='' bkg='' colorPrimary='' fontSize='' fontColor='' bgcolor='' channels='' genre_topicdescriptionlong='' width='' height='' live_autotitle='' live_quality='' l='http://www.youtube.com/' lang='flv' live_defaulttransition='' live_cue='' genre_cueling='' sig='' source_playlist_id='' player_heading='' container='' jsNamespace='' live_debug_logportnumber='' live_autohide='' live_stream_publickey='' skins='' skinLogo='' showTransRates='' showAudioQuality='' showVideoQuality='' sortField='' sortDirection='' fsFlash='' showTile='' pageIndex='' pagePageSize='' title='' autoplay='' hideAlphaCh='' station_selected='' station_selectedChannelRules='' station_scheduleRules='' station_AbsoluteStartTime='' station_VID='' assetType='' descriptors='' live_log_loadedTime='' startTime='' fsTemplate='' batch_CritterItems='' batch_DialParams='' netconn='true' netstream='true' disabledMenuItem='' logFileDownloadLink='' file='' longdescription='' description='' locale='' show_captions='' captions_file='' transcript_file='' blurb='' captionsLoadMode='' captionsLinkType='' use_preloader='' facebook_link='' twitter_link='' story_audio='' story_type='' story_tags='' persona_ids='' landmark_text='' landmark_location='' description_audio='' full_description='' story_source='' story_topic_ids='' adType='' device_codes=''  -->" +
              "<endtag />" +
              "<object classid=\"CLSID:d27cdb6e-ae6d-11cf-96b8-444553540000\" width=\"416\" height=\"351\" id=\"player\"><embed src=\"http://www.youtube.com/v/{0}?ap=%2526fmt%3D22&hl=en_US\" bgcolor=\"#000000\" name=\"player\" type=\"application/x-shockwave-flash\" AllowFullScreen=\"true\" allowscriptaccess=\"always\" width=\"416\" height=\"351\"></embed><param name=\"movie\" value=\"http://www.youtube.com/v/{0}?ap=%2526fmt%3D22&amp;hl=en_US&amp;fs=1\"></param><param name=\"wmode\" value=\"window\"></param><param name=\"allowscriptaccess\" value=\"always\"></param><param name=\"allowfullscreen\" value=\"true\"></param></object>" +
              "</body>" +
              "</html>",
            videoId
            );
          return true;
          }
        }
      html = string.Empty;
      return false;
      }

    private FrameworkElement GetVideoService(object source)
      {
      // A string takes the file path; anything else falls through and is cast to Uri.
      string fileName = source as string;
      if (fileName != null)
        {
        var player = new VideoPlayer.Page
          {
          Tag = fileName,
          };
        // The stream is opened when the page loads, not at construction, and it is tracked in
        // OpenStreams so it can be found and released later.
        player.Loaded += delegate
          {
            _stream = Storage.OpenDataFileForReading(fileName);
            OpenStreams.Add(_stream);
            player.SetSource(_stream);
          };
        return player;
        }

      try
        {
        // A non-Uri, non-string source throws InvalidCastException here, which the catch turns
        // into a message box.
        Uri uri = (Uri)source;

        Uri thumbnailUri;

        if (uri.IsAbsoluteUri)
          {
          // Only http and file schemes are accepted; https, relative URIs and other schemes reach
          // the throw below.
          if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeFile)
            {
            // A recognised host shows a clickable placeholder with a thumbnail instead of loading
            // the player right away.
            if (GetVideoServiceUri(uri, out thumbnailUri))
              {
              var placeholder = new MediaPlayerPlaceholder();
              placeholder.Source = uri;
              placeholder.Thumbnail.Source = new BitmapImage()
                {
                UriSource = thumbnailUri,
                };
              return placeholder;
              }
            VideoPlayer.Page page = new VideoPlayer.Page
            {
              Width = 256,
              Height = 192,
              Source = uri,
            };
            return page;
            }
          }
        throw new Exception("Cannot load uri");
        }
      catch (Exception ex)
        {
        // The full exception text is shown, and the method returns null instead of propagating the
        // exception.
        System.Windows.MessageBox.Show(ex.ToString());
        }
      return null;
      }

    /// <summary>
    /// Static, so it is shared by every MediaPlayer; file-name players add to it and the Loaded
    /// handler removes from it.
    /// </summary>
    public static System.Collections.Generic.List<Stream> OpenStreams = new System.Collections.Generic.List<Stream>();
    }
  }
