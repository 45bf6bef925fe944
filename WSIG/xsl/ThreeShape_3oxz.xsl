<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the order XML (.3ox) of a 3Shape .3oxz container into the container's info.cdx:
     when it was made, and the order's own attributes and values as they stand in the .3ox. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8" />
  <xsl:param name="current-datetime" />

  <xsl:template match="/">
    <info>
      <created><xsl:value-of select="$current-datetime" /></created>
      <source><xsl:value-of select="local-name(/*)" /></source>
      <order>
        <xsl:for-each select="/*/@*">
          <item name="{local-name()}"><xsl:value-of select="." /></item>
        </xsl:for-each>
        <xsl:for-each select="//*[not(*) and normalize-space(text())]">
          <item name="{local-name()}"><xsl:value-of select="normalize-space(.)" /></item>
        </xsl:for-each>
      </order>
    </info>
  </xsl:template>
</xsl:stylesheet>
