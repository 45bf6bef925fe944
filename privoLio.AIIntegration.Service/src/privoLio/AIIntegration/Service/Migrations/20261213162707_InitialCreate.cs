/*
 * Creates the SQLite schema that stores jobs: Up builds one Items table for all job kinds, and
 * Down drops it, deleting every stored row. The required Discriminator column, at most 8
 * characters, records which kind of job each row holds.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace privoLio.AIIntegration.Service.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Autoincrement keeps SQLite from reusing the Id of a deleted row. Created is kept as
            // TEXT because SQLite has no date type. The text columns are nullable, so a row may
            // leave fields such as ScanId or JawType empty.
            migrationBuilder.CreateTable(
                name: "Items",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DatasetId = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    State = table.Column<int>(type: "INTEGER", nullable: false),
                    ErrorCode = table.Column<string>(type: "TEXT", nullable: true),
                    ErrorMessage = table.Column<string>(type: "TEXT", nullable: true),
                    License = table.Column<string>(type: "TEXT", nullable: true),
                    TaskId = table.Column<string>(type: "TEXT", nullable: true),
                    UploadTryCount = table.Column<int>(type: "INTEGER", nullable: false),
                    ExceptionCount = table.Column<int>(type: "INTEGER", nullable: false),
                    Discriminator = table.Column<string>(type: "TEXT", maxLength: 8, nullable: false),
                    ScanId = table.Column<string>(type: "TEXT", nullable: true),
                    JawType = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Id alone is the key; no other index or unique constraint is created.
                    table.PrimaryKey("PK_Items", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Items");
        }
    }
}
