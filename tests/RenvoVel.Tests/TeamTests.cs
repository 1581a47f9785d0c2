using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.ViewModel;
using Xunit;

namespace RenvoVel.Tests
{
    // J7 team (issue 10): the employees grid, merge, import from Excel, employee details and the
    // audit trail, through KioskModel (and ExcelManager) the way the team view models call them,
    // against the in-process gateway.
    public class TeamTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture;

        public TeamTests(GatewayFixture fixture)
        {
            this.fixture = fixture;
        }

        // A venue with the roles Waiter (table server access) and Manager (manager access), added
        // the way SettingsVenueViewModel posts metadata items, and its metadata synced.
        KioskModel VenueWithRoles()
        {
            var model = fixture.NewVenue("Team");
            // MainViewModel opens the venue's local data first.
            model.InitSwitchVenue();
            foreach (var role in new[] { new { Name = "Waiter", Value = "YNN" }, new { Name = "Manager", Value = "NNY" } })
            {
                var item = new MetadataItemDTO { ItemId = -1, IsSystem = false, ItemName = role.Name, ItemValue = role.Value, ItemOrder = 1 };
                model.PostMetadata(MetadataSections.EmployeeRoles, item.ToJObject());
            }
            // The roles are posted to the server, and this sync brings them into Data.Metadata,
            // where Role looks them up.
            model.SyncAndSaveData<MetadataDTO>(true);
            return model;
        }

        static MetadataBaseDTO Role(KioskModel model, string name) => model.Data.Metadata.EmployeeRoles.Single(r => r.Name == name);

        // A new employee saved the way EmployeeDetailsViewModel saves one: the role picked
        // (which sets the permissions), then ToServerModel against a blank baseline.
        static Guid PostEmployee(KioskModel model, string name, MetadataBaseDTO role, bool? isActive)
        {
            var employee = new EmployeeDTO { Name = name, PhoneNumber = "0521112233", Role = role, IsActive = isActive, IsNew = true };
            // The first position is N and the role's value follows it: Waiter's YNN gives NYNN,
            // padded with N up to PermissionsLength.
            employee.Permissions = ("N" + role.Value).PadRight(PermissionTypes.PermissionsLength, 'N');
            dynamic result = model.PostEmployee(employee.ToServerModel(new EmployeeDTO()));
            return (Guid)result.Id;
        }

        [Fact]
        public void J7a_Grid_FiltersByRoleAndActive()
        {
            var model = VenueWithRoles();
            var waiter = Role(model, "Waiter");
            PostEmployee(model, "Ann", waiter, true);
            PostEmployee(model, "Ben", waiter, null);
            PostEmployee(model, "Cid", waiter, false);
            PostEmployee(model, "Dov", Role(model, "Manager"), false);

            // The filter EmployeesMainViewModel.GetFilters builds for a role and "not active".
            int? count = 0;
            // IsActive ne true keeps null as well as false, so Ben and Cid match; Dov is inactive
            // but a Manager. Name desc puts Cid before Ben.
            var page = model.GetEmployeesForGrid(ref count, string.Format("EmployeeRole eq {0} and IsActive ne true", waiter.Id), "Name desc", 0, 12);

            Assert.Equal(2, count);
            Assert.Equal(new[] { "Cid", "Ben" }, page.Select(e => e.Name));
            Assert.All(page, e => Assert.Equal(waiter, e.Role));
        }

        [Fact]
        public void J7b_Merge_LeavesOneEmployee()
        {
            var model = VenueWithRoles();
            var waiter = Role(model, "Waiter");
            var fromId = PostEmployee(model, "Gil Twin", waiter, true);
            var intoId = PostEmployee(model, "Gil Twins", waiter, null);

            // EmployeesMergeViewModel: both sides read with GetEmployee, the merged record sent as
            // its changes against the target.
            var from = model.GetEmployee(fromId);
            var into = model.GetEmployee(intoId);
            var merged = new EmployeeDTO { Name = into.Name, PhoneNumber = into.PhoneNumber, Role = into.Role, IsActive = true, Permissions = into.Permissions, Email = "gil@example.com" };
            // The changes are taken against the target as loaded, so only what differs from it,
            // such as Email and IsActive, is sent.
            model.Merge(from.Id, into.Id, merged.ToServerModel(into), 5);

            int? total;
            // Both names contain Gil, so a total of 1 shows the merged-from record is gone.
            var list = model.GetEmployeesList(out total, "Gil", 100);
            Assert.Equal(1, total);
            Assert.Equal(intoId, list.Single().Id);
            Assert.Equal("gil@example.com", model.GetEmployee(intoId).Email);
        }

        [Fact]
        public void J7c_Import_ReadsEmployeesWithRolesAndSavesThem()
        {
            var model = VenueWithRoles();
            var waiter = Role(model, "Waiter");
            var manager = Role(model, "Manager");
            // The translation sheet's right-hand columns map words and role names: Yes to True,
            // and Waiter to the Waiter role's id. Sheet and Index name the Employees sheet as
            // index 1.
            var path = WriteWorkbook(
                new[] { "Sheet", "Index", "", "Word", "Value", "", "Role", "Id" },
                new[]
                {
                    new object[] { "Employees", 1, null, "Yes", "True", null, "Waiter", waiter.Id },
                    new object[] { null, null, null, "No", "False", null, "Manager", manager.Id }
                },
                "Employees",
                new[] { "Code", "Phone", "Name", "Role", "Active" },
                new[]
                {
                    new object[] { 17, "050-123 4567", "Dana Imported", "Waiter", "Yes" },
                    new object[] { 18, "052-7654321", "Eli Imported", "Manager", "No" }
                });

            var excel = new ExcelManager();
            excel.ReadExcel(path);
            var rows = ((IEnumerable<object>)excel.ReadEmployees()).Cast<dynamic>().ToList();
            excel.CloseExcel();

            Assert.Equal(new[] { "Dana Imported", "Eli Imported" }, rows.Select(r => (string)r.Name));
            Assert.Equal(new[] { (int)waiter.Id, (int)manager.Id }, rows.Select(r => (int)r.RoleId));
            Assert.Equal(new bool?[] { true, false }, rows.Select(r => (bool?)r.IsActive));
            // The dashes and the space in 050-123 4567 are dropped.
            Assert.Equal("0501234567", (string)rows[0].Phone);

            // Each row saved as ImportEmployeesViewModel saves it.
            foreach (var row in rows)
            {
                // This is assigned to a long so the lambda below compares a typed value, because a
                // lambda can't be passed to a dynamically dispatched call.
                long roleId = row.RoleId;
                var employee = new EmployeeDTO { Name = row.Name, PhoneNumber = row.Phone, IsActive = row.IsActive, Role = model.Data.Metadata.EmployeeRoles.FirstOrDefault(x => x.Id == roleId), IsNew = true };
                // With no matching role, Role is null and the string is a lone N padded to
                // PermissionsLength.
                employee.Permissions = ("N" + employee.Role?.Value).PadRight(PermissionTypes.PermissionsLength, 'N');
                var content = employee.ToServerModel();
                // Code comes back as text and is parsed into the int EmployeeNumber; for example,
                // "17" gives 17.
                content.Add("EmployeeNumber", int.Parse((string)row.Code));
                Assert.NotEqual("Error", (string)((dynamic)model.PostEmployee(content)).Status);
            }

            int? count = 0;
            var saved = model.GetEmployeesForGrid(ref count, "contains(Name, 'Imported')", "Name", 0, 12);
            Assert.Equal(new[] { waiter, manager }, saved.Select(e => e.Role));

            // The synced employees, the venue owner among them, pass the permission checks of
            // GetEmployees: the imported waiter serves tables, the owner manages.
            model.SyncAndSaveData<EmployeeDTO>(true);
            Assert.Contains("Dana Imported", model.GetEmployees(EmployeeGroups.TableServer).Select(e => e.Name));
            // Eli is a Manager, and that role gives no table server access.
            Assert.DoesNotContain("Eli Imported", model.GetEmployees(EmployeeGroups.TableServer).Select(e => e.Name));
            // Owner comes with the venue, not the import, and is found after the sync above.
            Assert.Contains("Owner", model.GetEmployees(EmployeeGroups.VIPManager).Select(e => e.Name));
        }

        [Fact]
        public void ExcelManager_SheetWithNoNameInTranslation_GivesNoRows()
        {
            // The translation sheet names no sheet for the employees index (1).
            var path = WriteWorkbook(
                new[] { "Sheet", "Index", "", "Word", "Value", "", "Role", "Id" },
                new[] { new object[] { "Workplans", 2, null, "Yes", "True", null, "Waiter", 1 } },
                "Employees",
                new[] { "Code", "Phone", "Name", "Role", "Active" },
                new[] { new object[] { 1, "0501111111", "Nobody", "Waiter", "Yes" } });

            var excel = new ExcelManager();
            excel.ReadExcel(path);
            // Only Workplans at index 2 is named, so the Employees sheet, though present, yields
            // no rows.
            Assert.Empty((IEnumerable<object>)excel.ReadEmployees());
            excel.CloseExcel();
        }

        [Fact]
        public void J7d_EmployeeChanged_ReadsBack()
        {
            var model = VenueWithRoles();
            var id = PostEmployee(model, "Hila", Role(model, "Waiter"), true);

            // EmployeeDetailsViewModel: GetEmployee, edit, PutEmployee with the changes against
            // the loaded baseline.
            var employee = model.GetEmployee(id);
            var original = new EmployeeDTO();
            // The baseline is mapped before any edit, so ToServerModel sends only Email, Role and
            // Permissions, and Name is left as stored.
            SerializerHelper.Map(employee, original);
            employee.Email = "hila@example.com";
            employee.Role = Role(model, "Manager");
            employee.Permissions = ("N" + employee.Role.Value).PadRight(PermissionTypes.PermissionsLength, 'N');
            model.PutEmployee(employee.Id, employee.ToServerModel(original));

            var read = model.GetEmployee(id);
            Assert.Equal("hila@example.com", read.Email);
            Assert.Equal(Role(model, "Manager"), read.Role);
            // Manager's NNY gives NNNY, so position 3 is Y; Waiter's NYNN has N there.
            Assert.Equal('Y', read.Permissions[3]);
            Assert.Equal("Hila", read.Name);
        }

        [Fact]
        public void J7e_PermissionsSlider_ShortStoredString_OpensWithItsRights()
        {
            var model = VenueWithRoles();
            var id = PostEmployee(model, "Tal", Role(model, "Waiter"), true);
            // A permission string stored shorter than the full permission length.
            model.PutEmployee(id, JObject.FromObject(new { Permissions = "NYR" }));

            // EmployeeDetailsViewModel hands the stored string to the permissions slider's Init.
            var permissions = new EmployeePermissionsViewModel(model);
            permissions.Init(JObject.FromObject(new { Permissions = model.GetEmployee(id).Permissions }));

            var rights = permissions.EmployeePermissions.SelectMany(x => x.SubPermissions).ToDictionary(x => x.Position.Value, x => x.Value);
            Assert.Equal("Y", rights[1]);
            Assert.Equal("R", rights[2]);
            // Position 3, past the end of the stored string, opens as N.
            Assert.Equal("N", rights[3]);
        }

        [Fact]
        public void J7f_AuditTrail_ShowsChangesNewestFirst()
        {
            var model = VenueWithRoles();
            var id = PostEmployee(model, "Ido", Role(model, "Waiter"), true);
            foreach (var name in new[] { "Ido B", "Ido C" })
            {
                var employee = model.GetEmployee(id);
                var original = new EmployeeDTO();
                // A fresh baseline is taken each pass, so each Put sends only the new name and
                // logs one row.
                SerializerHelper.Map(employee, original);
                employee.Name = name;
                model.PutEmployee(id, employee.ToServerModel(original));
            }

            // AuditTrailViewModel opened from the employee details (entity type 5), first page.
            int? count;
            var logs = model.GetAuditLogs(id, 5, out count, 0, 12);

            Assert.Equal(2, count);
            // Two renames give two audit rows, newest first: Ido C above Ido B, each with the
            // value it replaced.
            Assert.Equal(new[] { "Ido C", "Ido B" }, logs.Select(l => l.NewValue));
            Assert.Equal(new[] { "Ido B", "Ido" }, logs.Select(l => l.OriginalValue));
            Assert.All(logs, l => Assert.Equal("Name", l.ColumnName));
            // Each change is credited to Owner, not to the employee who was edited.
            Assert.All(logs, l => Assert.Equal("Owner", l.EmployeeName));
        }

        #region A small .xlsx written here

        // Two sheets: the translation sheet first, then the data sheet; first rows are headers.
        static string WriteWorkbook(string[] translationHeader, object[][] translationRows, string dataSheet, string[] dataHeader, object[][] dataRows)
        {
            var path = Path.Combine(Path.GetTempPath(), "team-" + Guid.NewGuid().ToString("N") + ".xlsx");
            const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Part(zip, "[Content_Types].xml",
                    "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet2.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>" +
                    "</Types>");
                Part(zip, "_rels/.rels",
                    "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"" + rel + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Part(zip, "xl/workbook.xml",
                    "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"" + rel + "\"><sheets>" +
                    "<sheet name=\"Translation\" sheetId=\"1\" r:id=\"rId1\"/><sheet name=\"" + dataSheet + "\" sheetId=\"2\" r:id=\"rId2\"/></sheets></workbook>");
                Part(zip, "xl/_rels/workbook.xml.rels",
                    "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet1.xml\"/>" +
                    "<Relationship Id=\"rId2\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet2.xml\"/></Relationships>");
                Part(zip, "xl/worksheets/sheet1.xml", Sheet(translationHeader, translationRows));
                Part(zip, "xl/worksheets/sheet2.xml", Sheet(dataHeader, dataRows));
            }
            return path;
        }

        static void Part(ZipArchive zip, string name, string xml)
        {
            // Without a byte order mark, the XML declaration is the first thing in the entry.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
        }

        // Text as inline strings, numbers as values, null as no cell.
        static string Sheet(string[] header, object[][] rows)
        {
            // An empty header becomes null, so the separator columns get no header cell.
            var all = new[] { header.Select(h => h.Length == 0 ? null : (object)h).ToArray() }.Concat(rows).ToArray();
            var xml = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
            // Column letters come from 'A' plus the index, so this covers at most 26 columns; for
            // example, 8 headers and 3 rows give A1:H3.
            xml.AppendFormat("<dimension ref=\"A1:{0}{1}\"/><sheetData>", (char)('A' + header.Length - 1), all.Length);
            for (int r = 0; r < all.Length; r++)
            {
                xml.AppendFormat("<row r=\"{0}\">", r + 1);
                for (int c = 0; c < all[r].Length; c++)
                {
                    var value = all[r][c];
                    var cell = (char)('A' + c) + (r + 1).ToString();
                    if (value is string text)
                        xml.AppendFormat("<c r=\"{0}\" t=\"inlineStr\"><is><t>{1}</t></is></c>", cell, SecurityElement.Escape(text));
                    else if (value != null)
                        xml.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<c r=\"{0}\"><v>{1}</v></c>", cell, value);
                }
                xml.Append("</row>");
            }
            return xml.Append("</sheetData></worksheet>").ToString();
        }

        #endregion
    }
}
