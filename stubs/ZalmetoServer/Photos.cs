// Stand-in for the Zalmeto web service: photos (upload record, lookup by hash, lists, timeline), the albums made
// from the uploaded folders, comments, the upload configuration and the metadata notifications.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalmetoServer
{
    public partial class Server
    {
        private void AddPhotoRoutes()
        {
            Add("GET", "photos/list.json", true, r => ListPhotos(r, r.Q("album")));
            Add("GET", "photos/album-{aid}/list.json", true, r => ListPhotos(r, r.Arg("aid")));
            Add("GET", "photo/{id}/view.json", true, ViewPhoto);
            Add("GET", "photo/{id}/url/{size}.json", true, PhotoDisplayUrl);
            Add("POST", "photo/{id}/update.json", true, UpdatePhoto);
            Add("POST", "photo/{id}/rotate.json", true, RotatePhoto);
            Add("GET", "albums/list.json", true, ListAlbums);
            Add("POST", "album/{id}/update.json", true, RenameAlbum);
            Add("GET", "cfgroups/list.json", true, r => Ok(new object[0]));
            Add("GET", "zeus/albums", true, ZeusAlbums);
            Add("GET", "zeus/photos", true, PhotosInPeriod);
            Add("GET", "zeus/photos/timeline", true, Timeline);
            Add("GET", "zeus/photo", true, FindPhoto);
            Add("POST", "zeus/photo", true, AddPhoto);
            Add("GET", "zeus/configs", true, r => Ok(new
            {
                awsUploadPath = ZalmetoUrl + "s3/", awsUploadBucket = Bucket,
                awsUploadKey = "zalmeto-stand-in-key", awsUploadSecret = "zalmeto-stand-in-secret"
            }));
            Add("POST", "zeus/upload/notify/{*path}", true, UploadNotify);
            Add("GET", "zeus/comment/photo/{pid}", true, Comments);
            Add("POST", "zeus/comment/photo/{pid}", true, AddComment);
        }

        private Reply ListPhotos(Req r, string albumId)
        {
            IEnumerable<Photo> photos = Mine(r.User);
            if (albumId.Length > 0)
            {
                if (!_albums.Any(a => a.Aid == albumId && a.Owner == r.User.Uid))
                    return Fail(404, "No such album.");
                photos = photos.Where(p => p.AlbumId == albumId);
            }
            return Ok(Page(photos, r.Q("pageSize"), r.Q("page")).Select(PhotoJson).ToList());
        }

        private Reply ViewPhoto(Req r)
        {
            var p = Visible(r.User, r.Arg("id"));
            return p == null ? Fail(404, "No such photo.") : Ok(PhotoJson(p));
        }

        private Reply PhotoDisplayUrl(Req r)
        {
            var p = Visible(r.User, r.Arg("id"));
            if (p == null || p.Key == null)
                return Fail(404, "No such photo.");
            return Ok(PhotoUrl(p).Substring(ZalmetoUrl.Length - 1));
        }

        private Photo OwnPhoto(Req r)
        {
            var p = PhotoById(r.Arg("id"));
            return p != null && p.Owner == r.User.Uid ? p : null;
        }

        private Reply UpdatePhoto(Req r)
        {
            var p = OwnPhoto(r);
            if (p == null)
                return Fail(404, "No such photo.");
            p.Title = r.F("title");
            return Ok(PhotoJson(p));
        }

        private Reply RotatePhoto(Req r)
        {
            int degree;
            var p = OwnPhoto(r);
            if (p == null)
                return Fail(404, "No such photo.");
            if (!int.TryParse(r.F("degree"), NumberStyles.Integer, Inv, out degree))
                return Fail(400, "degree must be a number.");
            p.Rotation = ((degree % 360) + 360) % 360;
            return Ok(PhotoJson(p));
        }

        private Reply ListAlbums(Req r)
        {
            var list = new List<object>();
            foreach (var a in _albums.Where(a => a.Owner == r.User.Uid))
            {
                var photos = _photos.Where(p => p.AlbumId == a.Aid).ToList();
                list.Add(new
                {
                    id = a.Aid, owner = a.Owner, actor = a.Owner, name = a.Name, groups = "",
                    cover = photos.Count == 0 ? null : PhotoJson(photos[0]), totalRows = photos.Count, count = photos.Count,
                    currentPage = 1, currentRows = photos.Count, pageSize = photos.Count, totalPages = 1
                });
            }
            return Ok(list);
        }

        private Reply RenameAlbum(Req r)
        {
            var a = _albums.FirstOrDefault(x => x.Aid == r.Arg("id") && x.Owner == r.User.Uid);
            if (a == null)
                return Fail(404, "No such album.");
            if (r.F("name").Trim().Length == 0)
                return Fail(400, "The album name is empty.");
            a.Name = r.F("name").Trim();
            a.Updated = Now();
            return Ok(new { id = a.Aid, name = a.Name });
        }

        // takenAfter/takenBefore are yyyyMMdd days, both included.
        private static IEnumerable<Photo> InPeriod(IEnumerable<Photo> photos, Req r)
        {
            DateTime d;
            long after = long.MinValue, before = long.MaxValue;
            if (DateTime.TryParseExact(r.Q("takenAfter"), "yyyyMMdd", Inv, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out d))
                after = (long)(d - Epoch).TotalSeconds;
            if (DateTime.TryParseExact(r.Q("takenBefore"), "yyyyMMdd", Inv, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out d))
                before = (long)(d - Epoch).TotalSeconds + 86399;
            return photos.Where(p => p.DateTaken >= after && p.DateTaken <= before).OrderBy(p => p.DateTaken);
        }

        private Reply ZeusAlbums(Req r)
        {
            int items;
            if (!int.TryParse(r.Q("items"), out items) || items < 0)
                items = 4;
            var list = new List<object>();
            foreach (var a in _albums.Where(a => a.Owner == r.User.Uid))
            {
                var photos = InPeriod(_photos.Where(p => p.AlbumId == a.Aid), r).ToList();
                if (photos.Count == 0)
                    continue;
                list.Add(new
                {
                    aid = a.Aid, name = a.Name, updateTime = a.Updated, count = photos.Count,
                    shared = photos.Any(p => _shares.Any(s => s.Pids.Contains(p.Pid))) ? 1 : 0,
                    items = photos.Take(items).Select(p => new { pid = p.Pid }).ToList()
                });
            }
            return Ok(new { albums = list });
        }

        private Reply PhotosInPeriod(Req r)
        {
            var photos = InPeriod(Mine(r.User), r).Select(p => new { pid = p.Pid, dateTaken = Text(p.DateTaken), title = p.Title, filenameOriginal = FileName(p.UploadPath) });
            return Ok(new { photos = photos.ToList() });
        }

        private Reply Timeline(Req r)
        {
            var months = Mine(r.User).Select(p => FromUnix(p.DateTaken)).Select(d => new { Year = d.Year, Month = d.Month }).Distinct();
            return Ok(months.OrderByDescending(m => m.Year).ThenByDescending(m => m.Month).ToList());
        }

        private Reply FindPhoto(Req r)
        {
            var hash = r.Q("hashOriginal");
            var p = Mine(r.User).FirstOrDefault(x => x.Key != null && string.Equals(x.Hash, hash, StringComparison.OrdinalIgnoreCase));
            if (hash.Length == 0 || p == null)
                return Fail(404, "No photo has this hash.");
            return Ok(new { pid = p.Pid, pathBase = PhotoUrl(p) });
        }

        // Records a photo whose bytes the client put on S3 (currentPath names the object).
        private Reply AddPhoto(Req r)
        {
            var j = r.Json();
            var u = r.User;
            var hash = Str(j, "hashOriginal");
            if (hash.Length == 0)
                return Fail(400, "hashOriginal is required.");
            var key = ResolveObject(Str(j, "currentPath"));
            if (key == null)
                return Fail(404, "The uploaded object was not found: " + Str(j, "currentPath"));
            var pid = Str(j, "pid");
            var photo = PhotoById(pid);
            if (photo == null || photo.Owner != u.Uid)
            {
                photo = new Photo { Pid = photo == null && pid.Length > 0 ? pid : Guid.NewGuid().ToString("N"), Owner = u.Uid, DateUploaded = Now() };
                _photos.Add(photo);
            }
            photo.Hash = hash;
            photo.Device = Str(j, "uploadDevice");
            photo.UploadPath = Str(j, "uploadPath");
            photo.Key = key;
            photo.Size = _objects[key].Length;
            photo.DateTaken = Math.Max(0, Math.Min(int.MaxValue, Long(j, "dateTaken")));
            photo.Width = (int)Long(j, "width");
            photo.Height = (int)Long(j, "height");
            photo.Permission = (int)Long(j, "permission");
            var folder = Str(j, "path");
            if (folder.Length == 0)
                folder = photo.UploadPath.Substring(0, photo.UploadPath.Length - FileName(photo.UploadPath).Length).TrimEnd('/', '\\');
            photo.Folder = folder;
            photo.AlbumId = folder.Length == 0 ? null : AlbumFor(u, folder).Aid;
            if (photo.Device.Length > 0)
                u.Devices.Add(photo.Device);
            return Ok(new { pid = photo.Pid });
        }

        private Album AlbumFor(User u, string folder)
        {
            var a = _albums.FirstOrDefault(x => x.Owner == u.Uid && x.Folder == folder);
            if (a == null)
            {
                a = new Album { Aid = NewId("a"), Owner = u.Uid, Folder = folder, Name = FileName(folder.TrimEnd('/', '\\')) };
                _albums.Add(a);
            }
            a.Updated = Now();
            return a;
        }

        // Metadata the client put on S3: {"uid","device_id","metadata":[{uploadPath,dateTaken,exif}]} adds, "photos":[{path}] removes.
        private Reply UploadNotify(Req r)
        {
            var key = ResolveObject(r.Arg("path"));
            if (key == null)
                return Fail(404, "The uploaded object was not found: " + r.Arg("path"));
            JObject j;
            try
            {
                j = JObject.Parse(Encoding.UTF8.GetString(_objects[key]));
            }
            catch (JsonException)
            {
                return Fail(400, "The object is not JSON.");
            }
            var u = r.User;
            var device = Str(j, "device_id");
            var added = j["metadata"] as JArray;
            var removed = j["photos"] as JArray;
            if (added == null && removed == null)
                return Fail(400, "The object holds neither metadata nor photos.");
            if (device.Length > 0)
                u.Devices.Add(device);
            foreach (var m in (added ?? new JArray()).Concat(removed ?? new JArray()))
            {
                var path = Str(m, added != null ? "uploadPath" : "path");
                _metadata.RemoveAll(x => x.Owner == u.Uid && x.Device == device && x.Path == path);
                if (added != null)
                    _metadata.Add(new Meta { Owner = u.Uid, Device = device, Path = path, DateTaken = ToUnix(m["dateTaken"]) });
            }
            return Ok(new { device_id = device, count = _metadata.Count(x => x.Owner == u.Uid && x.Device == device) });
        }

        private Reply Comments(Req r)
        {
            var p = Visible(r.User, r.Arg("pid"));
            if (p == null)
                return Fail(404, "No such photo.");
            var comments = _comments.Where(c => c.Pid == p.Pid).OrderBy(c => c.Time).Select(c => new
            {
                uid = c.Uid, fullname = UserById(c.Uid).Fullname, comment_id = c.Id, message = c.Message, timestamp = c.Time
            });
            return Ok(new { comments = comments.ToList() });
        }

        private Reply AddComment(Req r)
        {
            var p = Visible(r.User, r.Arg("pid"));
            if (p == null)
                return Fail(404, "No such photo.");
            if (r.Q("message").Trim().Length == 0)
                return Fail(400, "The comment is empty.");
            var c = new Comment { Id = NewId("c"), Pid = p.Pid, Uid = r.User.Uid, Message = r.Q("message"), Time = Now() };
            _comments.Add(c);
            return Ok(new { comment_id = c.Id });
        }
    }
}
